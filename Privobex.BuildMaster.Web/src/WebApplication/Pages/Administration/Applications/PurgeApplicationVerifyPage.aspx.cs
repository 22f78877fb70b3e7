/*
 * Confirmation dialog that lists the applications to be purged, chosen by ids in the query string.
 * The submit button only closes the modal with the argument true, and this page performs no
 * deletion itself.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.WebApplication.Pages.Executions;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    [CanonicalUrl("/administration/applications/purge-verify")]
    [ModalPage(MinimumWidth = 400, MinimumHeight = 300)]
    [Privobex.Documentation.Tag("applications")]
    [PageTitle("Purge Applications")]
    [LicenseNotRequired]
    [SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.AccessAdminPages)]
    internal sealed class PurgeApplicationVerifyPage : BuildMasterPage
    {
        /// <summary>
        /// The argument is optional, so a missing ids value leaves this null; the query below then
        /// treats it as empty and lists nothing.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int[] ApplicationIds { get; set; }

        public static string BuildUrl(int[] applicationIds = null)
        {
            return BuildBaseUrl<PurgeApplicationVerifyPage>(Arg("ApplicationIds", applicationIds));
        }

        protected override void CreateChildControls()
        {
            // The join against the requested ids keeps only those applications. Ordering by group
            // name, with null treated as an empty string, and then by name places ungrouped
            // applications before grouped ones.
            var apps = DB.Applications_GetApplications(null, Privobex.Data.YNIndicator.Yes)
                .Join(this.ApplicationIds ?? new int[0], a => a.Application_Id, i => i, (a, i) => new { a, i })
                .OrderBy(a => a.a.ApplicationGroup_Name ?? string.Empty)
                .ThenBy(a => a.a.Application_Name)
                .Select(a => a.a);

            var btnSubmit = new PostBackButtonLink
            {
                InnerText = "Yes, Purge This Data",
                Class = "button solid red"
            };

            btnSubmit.Click += (s, e) =>
            {
                // Closing with true signals to the opener that the user confirmed.
                this.CloseModalWindowWithArgs(true);
            };

            this.MainContent.Add(
                new P("The following applications will be ", new B("permanently and irrevocably"), " deleted:"),
                new Ul(
                    from a in apps select new Li(Util.ConcatNE(a.ApplicationGroup_Name, ": ") + a.Application_Name)
                ),
                new P("These applications and all associated data, including configuration files, change scripts, and logs will be purged. Do you want to continue?"),
                new ActionButtonContainer(
                    btnSubmit,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
