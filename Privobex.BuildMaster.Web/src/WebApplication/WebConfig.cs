/*
 * Reads and writes the web application's settings as static properties on one private instance
 * whose values come from a database config source. Every value is stored as text and parsed on
 * each read. When stored text does not parse, each boolean property falls back by its own rule:
 * false, true, or an exception from Convert.ToBoolean. The forms timeout falls back to 30.
 */
using System;
using Privobex.BuildMaster.Configuration.Sources;
using Privobex.Configuration;
using Privobex.Configuration.Sources;

namespace Privobex.BuildMaster.Web.WebApplication
{
    public sealed partial class WebConfig : Config
    {
        /// <summary>
        /// The constructor is private, so this single instance is the only one, and all static
        /// properties go through it.
        /// </summary>
        private static readonly WebConfig i = new WebConfig();

        /// <summary>
        /// "Web" is handed to the Config base with no further use in this class.
        /// </summary>
        private WebConfig() : base("Web")
        {
        }

        /// <summary>
        /// The base obtains its source through this override, so these values are read from and
        /// written to DatabaseConfigSource.
        /// </summary>
        protected override IConfigSource GetConfigSource()
        {
            return new DatabaseConfigSource();
        }

        public static bool IntegratedAuthenticationEnabled
        {
            get
            {
                bool parsed;
                // Text that bool.TryParse rejects, including null, reads as false.
                if (!bool.TryParse(i.ReadValue("IntegratedAuthenticationEnabled"), out parsed))
                    return false;
                return parsed;
            }
            set { i.WriteValue("IntegratedAuthenticationEnabled", value.ToString()); }
        }

        public static string WebCustomErrorsMode
        {
            get { return i.ReadValue("WebCustomErrorsMode"); }
            set { i.WriteValue("WebCustomErrorsMode", value); }
        }

        public static bool LiveHelpEnabled
        {
            // Convert.ToBoolean turns null into false but throws FormatException for other text
            // that is not "True" or "False".
            get { return Convert.ToBoolean(i.ReadValue("LiveHelpEnabled")); }
            set { i.WriteValue("LiveHelpEnabled", value.ToString()); }
        }

        public static int FormsAuthenticationTimeout
        {
            // Text that does not parse as an integer gives a timeout of 30.
            get { return AH.ParseInt(i.ReadValue("FormsAuthenticationTimeout")) ?? 30; }
            set { i.WriteValue("FormsAuthenticationTimeout", value.ToString()); }
        }

        public static bool IgnoreServiceWarning
        {
            get
            {
                bool parsed;
                // When TryParse fails it leaves parsed false, so bad or missing text reads as false.
                bool.TryParse(i.ReadValue("IgnoreServiceWarning"), out parsed);
                return parsed;
            }
            set { i.WriteValue("IgnoreServiceWarning", value.ToString()); }
        }

        public static bool HasLoggedIn
        {
            get
            {
                bool parsed;
                // Follows the same parse pattern as IgnoreServiceWarning, so unparsable text reads
                // as false.
                bool.TryParse(i.ReadValue("HasLoggedIn"), out parsed);
                return parsed;
            }
            set { i.WriteValue("HasLoggedIn", value.ToString()); }
        }

        public static bool ReleaseNumberValidation
        {
            get
            {
                bool parsed;
                bool.TryParse(i.ReadValue("ReleaseNumberValidation"), out parsed);
                return parsed;
            }
            set { i.WriteValue("ReleaseNumberValidation", value.ToString()); }
        }

        public static bool ShowAddServerAgentRequiredWarning
        {
            // Unlike the properties above, a value that does not parse reads as true.
            get { return Util.Bool.ParseN(i.ReadValue("ShowAddServerAgentRequiredWarning")) ?? true; }
            set { i.WriteValue("ShowAddServerAgentRequiredWarning", value.ToString()); }
        }

        public static bool TriggerUpdateOnServerPage
        {
            // Also reads as true when ReadBoolean yields no value. The setter writes a nullable
            // bool rather than a string.
            get { return i.ReadBoolean("TriggerUpdateOnServerPage") ?? true; }
            set { i.WriteValue("TriggerUpdateOnServerPage", (bool?)value); }
        }
    }
}
