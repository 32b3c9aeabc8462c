namespace IxveZa
{
    /**
     * Phone number custom object
     */

    public class ClPhoneNumber
    {
        //============================= FIELDessss ===================================
        // The number
        public string PhoneNumber = "";

        // Type of phone number
        public string Label = "";
        public ClPhoneNumberType Type = ClPhoneNumberType.Mobile;

        //========================== HELPER FUCTIONS =================================
        // Returns the phone number type match with the given string
        public static ClPhoneNumberType GetTypeFromString(string type)
        {
            // The match is exact and case-sensitive. Null, other casings and unknown strings all
            // map to Mobile, which is also the field's default.
            if (type != null && type.Equals("pstn"))
                return ClPhoneNumberType.Pstn;
            else if (type != null && type.Equals("mobile"))
                return ClPhoneNumberType.Mobile;

            return ClPhoneNumberType.Mobile;
        }
    }
}
