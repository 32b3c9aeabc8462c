/*
 * Holds one call record as read from JSON, with Newtonsoft mapping the short keys onto properties
 * and UnixDateTimeConverter turning the time fields into DateTime values. The display methods
 * build state, detail and participant text, and every participant list goes through one shared
 * helper that filters and removes repeats. Two methods compare the conference's dial-in number,
 * and its PIN, with an employee's. The event-args class carries one conference event to handlers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxveZa
{
	public class VoipConference
	{
		[JsonProperty("uid")]
		public string UniqueId { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("state")]
		public VoipConferenceState State { get; set; }

		[JsonProperty("author")]
		public VoipConferenceParticipant Author { get; set; }

		/// <summary>
		/// Stays 0 when the key is missing from the JSON.
		/// </summary>
		[JsonProperty("gid")]
		public int GroupId { get; set; }

		[JsonProperty("start_time")]
		[JsonConverter(typeof(UnixDateTimeConverter))]
		public DateTime StartTime { get; set; }

		/// <summary>
		/// Nullable, unlike StartTime, so these two times can hold no value.
		/// </summary>
		[JsonProperty("connect_time")]
		[JsonConverter(typeof(UnixDateTimeConverter))]
		public DateTime? ConnectTime { get; set; }

		[JsonProperty("end_time")]
		[JsonConverter(typeof(UnixDateTimeConverter))]
		public DateTime? EndTime { get; set; }

		/// <summary>
		/// Either participant list may be null; ParticipantListToString turns null into an empty
		/// string.
		/// </summary>
		[JsonProperty("ps")]
		public List<VoipConferenceParticipant> CurrentParticipants { get; set; }

		[JsonProperty("all_ps")]
		public List<VoipConferenceParticipant> Participants { get; set; }

		/// <summary>
		/// Employee IDs, resolved through the directory only when InviteesToString runs.
		/// </summary>
		[JsonProperty("invitees")]
		public List<int> Invitees { get; set; }

		[JsonProperty(PropertyName = "din")]
		public string VoipConfPhoneNumber { get; set; }

		[JsonProperty(PropertyName = "pin")]
		public string VoipConfPin { get; set; }

        [JsonProperty(PropertyName = "is_call")]
        public bool? IsOneOnOne { get; set; }

		/// <summary>
		/// Kept as a string rather than a bool.
		/// </summary>
		[JsonProperty(PropertyName = "rec")]
		public string WasRecorded { get; set; }

		public bool MatchesConfBridgeForEmployee (ClEmployee employee)
		{
			// The matching rule lives in DinPin.IsMatch; this only wraps the conference's number
			// and PIN so they can be compared with the employee's.
			var conferenceDinPin = new DinPin ();
			conferenceDinPin.DIN = VoipConfPhoneNumber;
			conferenceDinPin.PIN = VoipConfPin;
			return conferenceDinPin.IsMatch(employee.DinPin);
		}

		public bool MatchesQuavotixNumberForEmployee(ClEmployee employee)
		{
			// Plain ordinal string equality: two nulls match, while numbers written in different
			// formats do not.
			return this.VoipConfPhoneNumber == employee.VoipConfPhoneNumber;
		}

		private string ParticipantListToString(IEnumerable<VoipConferenceParticipant> list)
		{
			if (list == null) {
				// A list left empty by the filter also gives "", because string.Join on no items
				// returns "".
				return "";
			}

			// Keeps entries with an employee ID or a phone number and shows each AggregateKey
			// once, using its first display name.
			return string.Join(", ", list
				.Where(p => p.EmployeeId != default(int) || !string.IsNullOrWhiteSpace(p.PhoneNumber))
				.GroupBy(p => p.AggregateKey, p => p.GetDisplayName(ClPersonNameFormat.FirstLastInitial))
				.Select(g => g.First()).ToList());
		}

		public string CurrentParticipantsToString()
		{
			return ParticipantListToString(CurrentParticipants);
		}

		public string ParticipantsToString()
		{
			return ParticipantListToString(Participants);
		}

		public string InviteesToString()
		{
			if (Invitees == null) {
				return "";
			}

			// Unknown IDs still resolve to a placeholder employee, so every invitee gets a list
			// entry.
			var inviteeParticipantList = (from e in Invitees let employee = AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById(e) 
				select new VoipConferenceParticipant {EmployeeId = employee.Id, PhoneNumber = employee.PhoneNumber}).ToList();

			return ParticipantListToString(inviteeParticipantList);
		}

		public string StateToString ()
		{
			// For example, a finished one-on-one call gives "Call Ended", and a running call with
			// no IsOneOnOne value gives "Conference Call in Progress".
			var sb = new System.Text.StringBuilder();
            // A null IsOneOnOne is treated as a conference.
            if (!IsOneOnOne.HasValue || !IsOneOnOne.Value)
            {
                sb.Append("Conference ");
			}

			if (State == VoipConferenceState.Finished) {
				sb.Append("Call Ended");
			} else {
				sb.Append("Call in Progress");
			}
			return sb.ToString();
		}

		public string DetailToString ()
		{
            // One-on-one calls have no participant detail line.
            if (IsOneOnOne.HasValue && IsOneOnOne.Value == true) 
            {
				return "";
			}
			// A finished call lists everyone who took part; a running one lists only those joined
			// now.
			if (State == VoipConferenceState.Finished) {
				return string.Format ("Participants: {0}", ParticipantsToString ());
			}
			return string.Format ("Joined: {0}", CurrentParticipantsToString ());
		}

		public TimeSpan CurrentDuration ()
		{
			// The subtraction ignores DateTime.Kind, so StartTime is taken to be UTC.
			var duration = DateTime.UtcNow - StartTime;
			// Clamped to zero, so a start time ahead of the device clock never gives a negative
			// duration.
			return (duration > TimeSpan.Zero) ? duration : TimeSpan.Zero;
		}
	}


	public class VoipConferenceChangeEventArgs : EventArgs
	{
		public VoipConferenceChangeEventArgs (VoipConferenceEvent conferenceEvent)
		{
			ConferenceEvent = conferenceEvent;
		}

		/// <summary>
		/// Set only by the constructor.
		/// </summary>
		public VoipConferenceEvent ConferenceEvent {
			get;
			private set;
		}
	}
}
