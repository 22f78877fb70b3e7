/*
 * Stores first-run flags for the web UI as named values in a "BuildMaster4" configuration group
 * kept in the database. Every static property goes through the single private instance i. Getters
 * parse the stored string with Util.Bool.ParseF, and setters store bool.ToString(), so the stored
 * text is "True" or "False".
 */
using Privobex.BuildMaster.Configuration.Sources;
using Privobex.Configuration;
using Privobex.Configuration.Sources;

namespace Privobex.BuildMaster.Web.WebApplication.Configuration
{
    /// <summary>
    /// The constructor is private, so the only instance is the static field i.
    /// </summary>
    internal sealed class BuildMaster4Config : Config
    {
        private BuildMaster4Config()
            : base("BuildMaster4")
        {
        }

        /// <summary>
        /// Points reads and writes for this group at the database instead of a file-based source.
        /// </summary>
        protected override IConfigSource GetConfigSource()
        {
            return new DatabaseConfigSource();
        }

        public static bool TookTour
        {
            get { return Util.Bool.ParseF(i.ReadValue("TookTour")); }
            set { i.WriteValue("TookTour", value.ToString()); }
        }

        public static bool TestedPlans
        {
            get { return Util.Bool.ParseF(i.ReadValue("TestedPlans")); }
            set { i.WriteValue("TestedPlans", value.ToString()); }
        }

        public static bool GaveFeeback
        {
            get { return Util.Bool.ParseF(i.ReadValue("GaveFeeback")); }
            set { i.WriteValue("GaveFeeback", value.ToString()); }
        }

        public static bool HideChecklist
        {
            get { return Util.Bool.ParseF(i.ReadValue("HideChecklist")); }
            set { i.WriteValue("HideChecklist", value.ToString()); }
        }

        public static bool FirstVisit
        {
            get { return Util.Bool.ParseF(i.ReadValue("FirstVisit")); }
            set { i.WriteValue("FirstVisit", value.ToString()); }
        }

        /// <summary>
        /// Static field initializers run before any static member is used, so i is set before the
        /// first property access, even though it is declared last.
        /// </summary>
        private static readonly BuildMaster4Config i = new BuildMaster4Config();
    }
}
