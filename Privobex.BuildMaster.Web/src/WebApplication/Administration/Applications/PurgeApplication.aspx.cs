/*
 * Shows a modal pop-up for purging one application, chosen by the applicationId query-string
 * value. CreateChildControls runs the base setup first, then loads that application's row to build
 * the title, and adds a warning box followed by a button row. The purge button asks for browser
 * confirmation before posting back. Its Click handler runs the purge procedure for that id and
 * then closes the window.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.ClientResources;
using System.Web.UI;
using System.Web.UI.WebControls;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Applications
{    
    [Tag("applications")]
    internal sealed class PurgeApplication : LegacyPopUpPageBase
    {
        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq152; }
        }

        /// <summary>
        /// ApplicationsPurge is the only task this page declares.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ApplicationsPurge };
            }
        }

        /// <summary>
        /// If true, this page will require a proper license.
        /// </summary>
        public override bool PerformLicenseCheck
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Set in the constructor, which runs before PreInit, the latest point at which ASP.NET
        /// accepts a MasterPageFile change.
        /// </summary>
        public PurgeApplication()
        {
            this.MasterPageFile = "~/Resources/MasterPages/Modal.master";
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var appId = parseQueryStringId("applicationId");

            var DA = StoredProcs.Applications_GetApplication(appId).ExecuteDataRow();

            // The title is built from the Application_Name column, so an application named "Web"
            // gives "Purge Web Application".
            this.Title = string.Format("Purge {0} Application", DA["Application_Name"]);

            // Returning the confirm result means Cancel yields false, which stops the postback, so
            // the Click handler does not run.
            var purgeLink = new Button
            {
                OnClientClick = "return confirm('Are you sure you want to permanently purge this application and its related data?');",
                CssClass="button",
                Text = "Purge Application Data"
            };
            // The id is parsed from the query string again when the postback runs. The window is
            // closed only after ExecuteNonQuery returns.
            purgeLink.Click += (s, e) => { StoredProcs.Applications_PurgeApplicationData(parseQueryStringId("applicationId")).ExecuteNonQuery(); CloseWindow(true); };

            MainContent.Add(new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Warning,
                Controls =
                {
                    new P { InnerHtml = "<b>IMPORTANT</b> &mdash; Purging this application will permanently remove it from BuildMaster.  All build/release history, schedules, configuration files, change scripts, events, and permissions associated with this application will be permanently and irrevocably deleted!" },
                    new P { InnerHtml = "Build Artifacts are <i>not</i> deleted when an application is purged." }
                }
            });
            // The purge button comes first in the container, followed by the close link.
            MainContent.Add(new ActionButtonContainer(purgeLink, new CloseModalButtonLink()));
        }
    }
}
