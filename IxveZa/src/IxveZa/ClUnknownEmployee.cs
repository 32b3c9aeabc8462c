/*
 * Placeholder employee named Unknown, with empty last name, email and title and no phone number.
 */
using ClWebRTC;

namespace IxveZa {
    public class ClUnknownEmployee : ClEmployee
    {
        public ClUnknownEmployee()
        {
            FirstName = "Unknown";
            LastName = "";
            EmailAddress = "";
            PhoneNumber = null;
            Title = "";
        }
    }
}
