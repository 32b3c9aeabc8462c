using Android.Content;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxveZa
{
	/// <summary>
	/// Device calendars. Only Init is called by the app today, so the calendar provider is not read
	/// and the lists stay empty.
	/// </summary>
	public class ClAndroidCalendarService : ICalendarService
	{
		private ContentResolver mContentResolver = null;

		public ClAndroidCalendarService()
		{
		}

		public void Init(object context = null)
		{
			mContentResolver = (ContentResolver)context;
		}

		public IEnumerable<Calendar> GetCalendars()
		{
			return new List<Calendar>();
		}

		public IEnumerable<CalendarEvent> GetEvents(DateTime startDate, DateTime endDate, Calendar[] calendars = null)
		{
			return new List<CalendarEvent>();
		}

		/// <summary>
		/// Nothing in the app turns an event into a group.
		/// </summary>
		public GroupManager CreateGroup(CalendarEvent cevent)
		{
			throw new NotSupportedException();
		}
	}
}
