using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// The one conversation of a group (room).
	/// </summary>
	public class GroupConversation : Conversation, IGroupConversation
	{
		public GroupConversation()
		{
			ConversationType = ConversationType.Group;
		}

		[JsonProperty("group_id")]
		public int GroupId { get; set; }

		public override IEnumerable<ConversationParticipant> GetParticipants(IDirectoryService dirService = null)
		{
			// Falls back to the app's directory service when none is passed.
			dirService = dirService ?? AppServices.DirectoryService;
			var group = dirService.GetGroup(GroupId);
			// An unknown group gives no participants, not an error.
			if (group == null) {
				return Enumerable.Empty<ConversationParticipant>();
			}
			return dirService.GetGroupMembers(group).Select(m => new ConversationParticipant(m.EmployeeId)).ToList();
		}

		/// <summary>
		/// The conference line of the room; the flag tells whether a conference is running.
		/// </summary>
		public override string GetBannerText(out bool active)
		{
			var conference = GetLastConference();
			// Active needs all three: a last conference, no end time, and the Started state.
			active = conference != null && !conference.EndTime.HasValue && conference.State == VoipConferenceState.Started;
			return active ? "Conference call in progress" : "Tap to start a conference call";
		}

		public override bool IsAdhocCall(IDirectoryService dirService = null)
		{
			dirService = dirService ?? AppServices.DirectoryService;
			var group = dirService.GetGroup(GroupId);
			// An unknown group is never an ad hoc call.
			return group != null && new GroupManager(group, dirService).IsOneOnOne();
		}
	}
}
