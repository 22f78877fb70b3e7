/*
 * Checks user-entered names against fixed rules and returns a ValidationResults that is either a
 * success or a failure carrying one message. Each public method only picks the label that starts
 * the message and which of two rule sets applies. Module names use the stricter set, which allows
 * no spaces or periods, and every other kind uses the general set. Checks run in order, and the
 * first one that fails decides the message.
 */
using System;
using System.Linq;
using Privobex.Web;

namespace Privobex.BuildMaster.Web.WebApplication
{
    internal static class CommonNameValidator
    {
        /// <summary>
        /// Upper bound on name length, shared by both rule sets. The failure messages spell out the
        /// same 50 as text, so they must change along with this value.
        /// </summary>
        public const int MaxLength = 50;

        public static ValidationResults Server(string value)
        {
            return Validate("Server", value);
        }
        public static ValidationResults Raft(string value)
        {
            return Validate("Raft", value);
        }
        public static ValidationResults Plan(string value)
        {
            return Validate("Plan", value);
        }
        public static ValidationResults Script(string value)
        {
            return Validate("Script", value);
        }
        public static ValidationResults Module(string value)
        {
            return ValidateNoSpaces("Module", value);
        }
        public static ValidationResults Environment(string value)
        {
            return Validate("Environment", value);
        }
        public static ValidationResults Pipeline(string value)
        {
            return Validate("Pipeline", value);
        }
        public static ValidationResults Credential(string value)
        {
            return Validate("Credential", value);
        }
        public static ValidationResults ServerRole(string value)
        {
            return Validate("Server Role", value);
        }
        public static ValidationResults ReleaseTemplate(string value)
        {
            return Validate("Release Template", value);
        }
        public static ValidationResults TextTemplate(string value)
        {
            return Validate("Text Template", value);
        }
        public static ValidationResults ValidateCredential(string value)
        {
            return Validate("Credential", value);
        }
        public static ValidationResults ValidateSecureResource(string value)
        {
            return Validate("Secure Resource", value);
        }

        /// <summary>
        /// Order matters here. The empty check guards value[0], and the first character must be a
        /// letter. So a name with leading whitespace such as " Web" fails as not starting with a
        /// letter, and the trim check in practice reports only trailing whitespace, as in "Web ".
        /// </summary>
        private static ValidationResults Validate(string nameType, string value)
        {
            if (value == null || value.Length == 0)
                return new ValidationResults(false, nameType + " names must be at least 1 character in length.");
            if (!char.IsLetter(value[0]))
                return new ValidationResults(false, nameType + " names must start with a letter.");
            if (value.Trim() != value)
                return new ValidationResults(false, nameType + " names must not contain leading or trailing spaces.");
            // Length is tested before the character set, so a 60-character name that also contains
            // '#' gets the length message.
            if (value.Length > MaxLength)
                return new ValidationResults(false, nameType + " names must be 50 characters or fewer in length.");
            // char.IsLetterOrDigit accepts Unicode letters and digits, not only ASCII. The space
            // allowed here may appear inside a name, as in "Web Server".
            if (!value.All(c => char.IsLetterOrDigit(c) || c == ' ' || c == '.' || c == '_' || c == '-'))
                return new ValidationResults(false, nameType + " names may only contain alphanumeric characters, spaces, periods, underscores, or dashes.");

            return new ValidationResults(true);
        }

        /// <summary>
        /// There is no trim check because spaces fail the character test anyway, so "my module" and
        /// "module " both get the character-set message. Periods are rejected too, so "Core.Utils"
        /// fails.
        /// </summary>
        private static ValidationResults ValidateNoSpaces(string nameType, string value)
        {
            if (value == null || value.Length == 0)
                return new ValidationResults(false, nameType + " names must be at least 1 character in length.");
            if (!char.IsLetter(value[0]))
                return new ValidationResults(false, nameType + " names must start with a letter.");
            if (value.Length > MaxLength)
                return new ValidationResults(false, nameType + " names must be 50 characters or fewer in length.");
            if (!value.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-'))
                return new ValidationResults(false, nameType + " names may only contain alphanumeric characters, underscores, or dashes.");

            return new ValidationResults(true);
        }
    }
}
