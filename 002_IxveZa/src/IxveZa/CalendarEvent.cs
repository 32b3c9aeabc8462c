using System;
using System.Collections.Generic;

namespace IxveZa
{
	/// <summary>
	/// A device calendar event; its attendees can become a group (ICalendarService.CreateGroup).
	/// </summary>
	public class CalendarEvent
	{
		public string Id { get; set; }

		public string CalendarId { get; set; }

		public string Title { get; set; }

		public DateTime StartDate { get; set; }

		public DateTime EndDate { get; set; }

		public List<string> AttendeeEmails { get; set; }
	}
}
