namespace IxveZa
{
	/// <summary>
	/// A calendar on the device.
	/// </summary>
	public class Calendar
	{
		public string Id { get; set; }

		public string Name { get; set; }
	}
}
