/*
 * Holds a DIN and a PIN as strings and renders them as text in three ways, each going through the
 * phone-number string extensions GetCleanPhoneNumber and GetPrettyPhoneNumber. IsMatch compares
 * two pairs by exact string value.
 */
using System;


namespace IxveZa
{
    public class DinPin
    {
        public DinPin()
        {
        }

        public string DIN { get; set; }

        public string PIN { get; set; }

        /// <summary>
        /// Returns empty when both values are null or empty; with no PIN only the DIN is shown.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(DIN) && string.IsNullOrEmpty(PIN))
            {
                return "";
            }
            if (string.IsNullOrEmpty(PIN))
            {
                return "Dial in: "+DIN.GetCleanPhoneNumber().GetPrettyPhoneNumber();
            }
            return string.Format("Dial In: {0}  Pin: {1}", DIN.GetPrettyPhoneNumber(), PIN);
        }

        /// <summary>
        /// Null and empty count as different here: a null PIN never matches a non-null one, even
        /// "", and two null DINs never match.
        /// </summary>
        public bool IsMatch(DinPin dinPin)
        {
            if (dinPin.DIN == null && DIN == null)
            {
                return false;
            }

            if ((dinPin.PIN == null && PIN != null) || (dinPin.PIN != null && PIN == null))
            {
                return false;
            }

            if (dinPin.PIN == null && PIN == null)
            {
                return dinPin.DIN == DIN;
            }

            // Here both PINs are non-null; either DIN may still be null.
            return dinPin.DIN == DIN && dinPin.PIN == PIN;
        }

        /// <summary>
        /// The PIN follows " x", so a PIN of "12" makes the result end in " x12".
        /// </summary>
        public string GetDisplayNumber()
        {
            if (string.IsNullOrEmpty(DIN) && string.IsNullOrEmpty(PIN))
            {
                return "";
            }
            if (string.IsNullOrEmpty(PIN))
            {
                return DIN.GetCleanPhoneNumber().GetPrettyPhoneNumber();
            }
            return DIN.GetCleanPhoneNumber().GetPrettyPhoneNumber() + " x" + PIN;
        }

        /// <summary>
        /// string.Format writes a null part as empty, so DIN "5551234" with a null PIN gives
        /// "5551234;" before cleaning.
        /// </summary>
        public string GetDialPhoneNumber()
        {
            return string.Format("{0};{1}", DIN, PIN).GetCleanPhoneNumber();
        }
    }
}
