/*
 * An OAuth request carries only a settable Authority string.
 */
namespace IxveZa {
	public interface IOAuthRequest {
		string Authority { get; set; }
	}
}
