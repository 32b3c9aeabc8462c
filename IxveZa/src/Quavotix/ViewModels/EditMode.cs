namespace Quavotix.ViewModels
{
	public enum EditMode
	{
		Readonly,
		Edit
	}
}
