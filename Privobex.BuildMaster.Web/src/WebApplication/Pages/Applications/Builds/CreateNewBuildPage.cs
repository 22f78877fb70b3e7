/*
 * Page for creating a new build, as opposed to importing one, built on CreateBuildPageBase. It
 * puts the application's name in the title, adds no import controls, and gives a Create Build
 * button that calls CreateBuild only when page validation passes. Because it keeps the default
 * IsImport of false, it lists only releases with no build importer configuration.
 */
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Diagnostics;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [Tag("builds")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    [ApplicationCanonicalUrl("/builds/create")]
    [SecuredTaskRequired(SecuredTask.BuildsAdd)]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Builds)]
    internal sealed class CreateNewBuildPage : CreateBuildPageBase
    {
        /// <summary>
        /// The optional release number travels as the ReleaseNumber query argument, which fills the
        /// base page's ReleaseNumber property.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber = null)
        {
            return BuildBaseUrl<CreateNewBuildPage>(applicationId, Arg("ReleaseNumber", releaseNumber));
        }

        protected override void CreateChildControls()
        {
            // The title is set before the base method runs, so it is in place even when the base
            // returns early with a message.
            this.Title = string.Format("Create {0} Build", this.BmApplication.Application_Name);

            base.CreateChildControls();
        }

        protected override System.Web.UI.WebControls.Button GetSaveButton()
        {
            var saveButton = new System.Web.UI.WebControls.Button
            {
                CssClass = "button",
                Text = "Create Build"
            };
            saveButton.Click += (s, e) =>
            {
                // Failed validators leave the form as it is and create no build.
                if (!this.IsValid)
                    return;

                this.CreateBuild();
            };
            return saveButton;
        }

        protected override Control GetImportBuildControls()
        {
            // An empty Control adds nothing visible to the form's layout.
            return new Control();
        }
    }
}
