/*
 * Reads calendars and their events in a date range, optionally limited to given calendars, and
 * builds a group manager from one event.
 */
using System;
using System.Collections.Generic;

namespace IxveZa
{
	public interface ICalendarService
	{
		void Init(object context = null);
		IEnumerable<Calendar> GetCalendars();
		IEnumerable<CalendarEvent> GetEvents(DateTime startDate, DateTime endDate, Calendar[] calendars = null);

		GroupManager CreateGroup(CalendarEvent cevent);
	}
}
