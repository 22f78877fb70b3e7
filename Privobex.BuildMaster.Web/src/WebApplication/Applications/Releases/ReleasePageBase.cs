/*
 * Base for release pages: reads the release number from the query string and formats a release
 * number with an optional name.
 */
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases
{
    [Tag("releases")]
    public abstract class ReleasePageBase : LegacyApplicationPageBase
    {
        protected ReleasePageBase()
        {
        }

        protected virtual string ReleaseNumber
        {
            get { return this.Request.QueryString["releaseNumber"]; }
        }

        protected static string FormatRelease(string releaseNumber, string releaseName)
        {
            // For example, ("1.2", "Beta") gives "1.2 - Beta", while ("1.2", null) or ("1.2", "")
            // gives just "1.2".
            if (string.IsNullOrEmpty(releaseName))
                return releaseNumber;
            return releaseNumber + " - " + releaseName;
        }
    }
}
