namespace Quavotix.ViewModels
{
	/// <summary>
	/// The keyboard an entry is edited with.
	/// </summary>
	public enum KeyboardType
	{
		Text,
		Email,
		Number
	}
}
