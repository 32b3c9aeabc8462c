/*
 * Turns dates, times and durations into short display strings. DateFormattedRelativeToToday counts
 * calendar days with DaysBetweenDates to choose between "Today", "Yesterday" and a written date.
 * The weekday helpers map DayOfWeek numbers (0 is Sunday, 6 is Saturday) to fixed English names.
 * DateTimeToString works from the time elapsed since a UTC instant instead.
 */
using System;

namespace IxveZa
{
    public static class DateTime_PrettyPrint
    {
        public static string DateFormattedRelativeToToday(this DateTime otherDay)
        {
            var loc = AppServices.LocalizationService;
            // Days count calendar dates, so a message sent late yesterday shows "Yesterday" even
            // when less than 24 hours old.
            var days = DaysBetweenDates(otherDay.Date, DateTime.Today);
            string msgDate;
            // DaysBetweenDates returns an absolute difference, so a future date falls into the
            // same case as a past date the same distance away.
            switch (days)
            {
                case (0):
                    msgDate = loc.Localize("todayUpper_WordText", "Today");
                    break;
                case (1):
                    msgDate = loc.Localize("yesterdayUpper_WordText", "Yesterday");
                    break;
                case (2):
                case (3):
                case (4):
                case (5):
                case (6):
                    // Two to six days away uses the culture's long date pattern "D". The default
                    // case uses a fixed month-day-year layout.
                    msgDate = string.Format("{0}", otherDay.ToString("D"));
                    break;
                default:
                    msgDate = string.Format("{0}", otherDay.ToString("MMMM dd, yyyy"));
                    break;
            }

            return msgDate;
        }

        public static string DayOfWeekTodayAbbreviation(this DateTime date)
        {
            // The receiver is not read. The weekday comes from the current local clock, so any
            // DateTime gives today's abbreviation.
            return DayOfWeekAbbreviation(date, TodaysWeekdayNumber(date));
        }

        public static string DayOfWeekFullName(this DateTime unused, int num)
        {
            var day = "";

            // Any value outside 0 to 6 throws rather than returning the empty initial string.
            switch (num)
            {
                case (0):
                    day = "Sunday";
                    break;
                case (1):
                    day = "Monday";
                    break;
                case (2):
                    day = "Tuesday";
                    break;
                case (3):
                    day = "Wednesday";
                    break;
                case (4):
                    day = "Thursday";
                    break;
                case (5):
                    day = "Friday";
                    break;
                case (6):
                    day = "Saturday";
                    break;
                default:
                    throw new IndexOutOfRangeException("A date in DayOfWeekFullName must be in 0....6");
            }

            return day;
        }

        public static string DayOfWeekAbbreviation(this DateTime date, int numOfDay)
        {
            string day;

            switch (numOfDay)
            {
                case (0):
                    day = "SUN";
                    break;
                case (1):
                    day = "MON";
                    break;
                case (2):
                    day = "TUE";
                    break;
                case (3):
                    day = "WED";
                    break;
                case (4):
                    day = "THUR";
                    break;
                case (5):
                    day = "FRI";
                    break;
                case (6):
                    day = "SAT";
                    break;
                default:
                    throw new IndexOutOfRangeException("Index in DayOfWeekAbbreviation must be in 0....6");
            }

            return day;
        }


        public static int DaysBetweenDates(this DateTime fromDate, DateTime toDate)
        {
            // Math.Abs makes argument order irrelevant, and the cast truncates, so 1.75 days gives
            // 1. Midnight-aligned inputs give whole calendar days.
            return (int) Math.Abs((fromDate - toDate).TotalDays);
        }

        public static int TodaysWeekdayNumber(this DateTime unused)
        {
            // Casting DayOfWeek gives 0 to 6, which is exactly the range both name tables accept.
            return (int) DateTime.Now.DayOfWeek;
        }
        /// <summary>
        /// A UTC time relative to now: "now" within a minute; within the hour "5 min ago" (or the
        /// clock time when shortFormat); the clock time today; "Yesterday"; the weekday within a
        /// week; else the date.
        /// </summary>
        public static string DateTimeToString(this DateTime date, bool shortFormat)
        {
            // ToLocalTime treats an Unspecified Kind as UTC and returns a Local value unchanged.
            var local = date.ToLocalTime();
            var age = DateTime.Now - local;
            // A timestamp slightly in the future has a negative age, so it also shows "now".
            if (age < TimeSpan.FromMinutes(1))
                return "now";
            // Minutes are truncated, so 5 min 50 s shows "5 min ago". With shortFormat, a time 20
            // minutes ago falls through to its clock time instead, or to "Yesterday" if midnight
            // came in between.
            if (age < TimeSpan.FromHours(1) && !shortFormat)
                return string.Format("{0} min ago", (int)age.TotalMinutes);
            if (local.Date == DateTime.Today)
                return local.ToString("h:mm tt");
            if (local.Date == DateTime.Today.AddDays(-1))
                return "Yesterday";
            if (age < TimeSpan.FromDays(7))
                return local.ToString(shortFormat ? "ddd" : "dddd");
            return local.ToString(shortFormat ? "M/d/yy" : "MMMM d, yyyy");
        }

        /// <summary>
        /// "m:ss", or "h:mm:ss" from an hour on.
        /// </summary>
        public static string TimeSpanToPrettyDurationString(this TimeSpan duration)
        {
            // 1 h 5 min 9 s gives "1:05:09", and 90 s gives "1:30".
            return duration.ToString(duration.TotalHours >= 1 ? @"h\:mm\:ss" : @"m\:ss");
        }
    }
}
