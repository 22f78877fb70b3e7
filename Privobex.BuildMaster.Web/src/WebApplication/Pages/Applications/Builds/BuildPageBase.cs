/*
 * Abstract base for build pages: it extends the release page base with a BuildNumber string that
 * is marked as a query-string argument.
 */
using Privobex.Documentation;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    internal abstract class BuildPageBase : Releases.ReleasePageBase
    {
        [QueryStringArgument]
        public string BuildNumber { get; set; }
    }
}
