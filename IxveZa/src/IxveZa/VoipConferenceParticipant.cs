/*
 * Models one conference participant read from JSON with short keys, and derives from it a grouping
 * key, a display name and a ClEmployee; an EmployeeId of 0 marks a participant known only by phone
 * number.
 */
using Newtonsoft.Json;


namespace IxveZa
{
    public class VoipConferenceParticipant
    {

        public VoipConferenceParticipant()
        {
        }

        [JsonProperty(PropertyName = "pid")]  // participant id
        public string Id { get; set; }

        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "pn")]
        public string PhoneNumber { get; set; }

        [JsonProperty(PropertyName = "eid")]
        public int EmployeeId { get; set; }

        // are they talking to the conference?
        [JsonProperty(PropertyName = "tk", NullValueHandling=NullValueHandling.Ignore)]
        public bool IsTalking { get; set; }

        /// <summary>
        /// EmployeeId 0 yields PhoneNumber; otherwise EmployeeId 42 yields " ~ 42 ~ ", so entries
        /// for one employee share a key.
        /// </summary>
        public string AggregateKey
        {
            get { return EmployeeId == 0 ? PhoneNumber : (" ~ "+EmployeeId+" ~ ");}
        }

        public string GetDisplayName(ClPersonNameFormat nameFormat, IDirectoryService dirService=null)
        {
            // Falls back to the application-wide directory service when none is passed.
            dirService = dirService ?? AppServices.DirectoryService;
            if (EmployeeId == 0)
            {
                return PhoneNumber.GetCleanPhoneNumber().GetPrettyPhoneNumber();
            }
            // A failed lookup gives null through ?. and ends as "unknown".
            var name = dirService.GetEmployeeById(EmployeeId)?.GetDisplayName(nameFormat, false);
            return name ?? "unknown";
        }

        public ClEmployee ToEmployee()
        {
            // Participant Id and IsTalking are not carried over; Name goes into FirstName only.
            return new ClEmployee {Id = EmployeeId,FirstName = Name, PhoneNumber = PhoneNumber};
        }

        public override string ToString()
        {
            return string.Format("[VoipConferenceParticipant: Id={0}, Name={1}, PhoneNumber={2}, EmployeeId={3}, IsTalking={4}, AggregateKey={5}]", Id, Name, PhoneNumber, EmployeeId, IsTalking, AggregateKey);
        }

    }
}
