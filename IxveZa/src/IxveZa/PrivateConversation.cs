using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// A one-to-one chat between EmployeeId (self) and PeerId.
	/// </summary>
	public class PrivateConversation : Conversation, IPrivateConversation
	{
		public PrivateConversation()
		{
			ConversationType = ConversationType.Private;
		}

		[JsonProperty("employee_id")]
		public int EmployeeId { get; set; }

		[JsonProperty("peer_id")]
		public int PeerId { get; set; }

		public override IEnumerable<ConversationParticipant> GetParticipants(IDirectoryService dirService = null)
		{
			return new[] { new ConversationParticipant(EmployeeId), new ConversationParticipant(PeerId) };
		}

		/// <summary>
		/// The peer's presence line; the flag tells whether the peer is outside the company.
		/// </summary>
		public override string GetBannerText(out bool external)
		{
			var dirService = AppServices.DirectoryService;
			var peer = dirService.GetEmployeeOrUnknownEmployeeById(PeerId);
			var self = dirService.GetSelf();
			external = self != null && peer.CompanyId != self.CompanyId;
			return peer.GetDisplayPresence();
		}
	}
}
