/*
 * Modal administration page for choosing several applications and deactivating them, with links to
 * purge them instead. CreateChildControls builds the picker and a postback button, then adds a
 * warning box, the picker field and the button row to the main content. On postback, the button's
 * click handler reads the picker's selected items, treats each value as an integer application id,
 * deactivates them one by one and then closes the modal.
 */
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    [CanonicalUrl("/administration/applications/deactivate")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApplications)]
    [PageTitle("Deactivate Applications")]
    [Documentation.Tag("applications")]
    [Privobex.Licensing.LicenseNotRequired]
    [ModalPage]
    internal sealed class DeactivateApplicationPage : BuildMasterPage
    {
        public static string BuildUrl() => BuildBaseUrl<DeactivateApplicationPage>();

        protected override void CreateChildControls()
        {
            // A fixed ID lets the posted selection be matched back to this control on postback,
            // before the click handler reads it.
            var ctlApplications = new MultiApplicationPicker
            {
                ID = "ctlApplications",
                PlaceHolder = "Select applications to deactivate..."
            };

            var ctlDeactivate = new PostBackButtonLink
            {
                InnerText = "Deactivate Applications",
                Class = "button solid orange"
            };

            ctlDeactivate.Click += delegate
            {
                // int.Parse throws on any value that is not a whole number. The query is deferred,
                // so nothing is parsed until ToList runs below.
                var apps = from li in ctlApplications.Items.Cast<ListItem>()
                           where li.Selected
                           select int.Parse(li.Value);
                // Each call gets its own id. If one throws, the remaining ids are skipped and the
                // close below never runs.
                foreach (var a in apps.ToList())
                    DB.Applications_DeactivateApplication(a);

                // The modal closes only after every selected application has been handled, and
                // also when nothing was selected.
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Warning,
                    new SimpleHtml.P(
                        "De-activating an application will cancel all of its releases, deactivate automatic builds, and remove it ",
                        "from navigation and other menus throughout BuildMaster, keeping historical data for the application. "),
                    new SimpleHtml.P("If you do not wish to keep any data or history for these applications, you may ", new SimpleHtml.A("purge them") { Href = PurgeApplicationPage.BuildUrl() }, " from the system completely.")                    
                ),
                new SlimFormField("Applications to deactivate:", ctlApplications),
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(new ButtonLink(PurgeApplicationPage.BuildUrl(), "Purge...") { Class = "button solid red" }),
                    ctlDeactivate,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
