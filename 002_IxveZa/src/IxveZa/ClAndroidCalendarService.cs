using Android.Content;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxveZa
{
	/// <summary>
	/// Device calendars. Only Init is called by the app today, so the calendar provider is not read
	/// and the lists stay empty; CreateGroup turns an event's attendees into a new ad hoc group.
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
		/// The group is not saved here; the caller creates it through the returned manager.
		/// Attendees unknown to the directory are left out.
		/// </summary>
		public GroupManager CreateGroup(CalendarEvent cevent)
		{
			var dirService = AppServices.DirectoryService;
			var manager = new GroupManager(new ClGroup(ClGroupType.AdHoc) { Name = cevent.Title, CalendarEvent = cevent }, dirService);
			manager.Owners.Add(dirService.GetSelf());
			manager.Members.AddRange((cevent.AttendeeEmails ?? new List<string>())
				.Select(email => dirService.GetEmployeeByEmail(email)).Where(e => e != null));
			return manager;
		}
	}
}
