namespace IxveZa
{
	/// <summary>
	/// A device calendar event; a group made for one is left out of the picker.
	/// </summary>
	public class CalendarEvent
	{
	}
}
