using System.Text.RegularExpressions;

#if BUILD_CLEM
using IxveZa;
#endif

namespace Voip.Core
{
    public class SignalId
    {

        // '+' indicates any recipient.
        public const string Any = "+";

        public const string EmployeeCategory = "e";
        public const string GroupCategory = "g";

        public string Category;
        public string Number;

        public SignalId(string category, string number)
        {
            this.Category = category;
            this.Number = number;
        }

        public bool IsEmployee
        {
            get { return this.Category == EmployeeCategory; }
        }

        public bool IsGroup
        {
            get { return this.Category == GroupCategory; }
        }

        static readonly Regex sRegex = new Regex(@"(\w)/(\d+)");

        public static SignalId Parse(string topic)
        {
            var match = sRegex.Match(topic);
            if (!match.Success)
            {
                return null;
            }

            return new SignalId(match.Groups[1].Value, match.Groups[2].Value);
        }

        public override string ToString()
        {
            return string.Format("{0}/{1}", Category, Number);
        }
    }
}
