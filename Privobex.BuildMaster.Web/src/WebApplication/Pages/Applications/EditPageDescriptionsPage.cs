using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    /// <summary>
    /// Edits the Markdown text the application's build pages show at their top.
    /// </summary>
    [ModalPage]
    [ApplicationCanonicalUrl("/settings/page-descriptions")]
    [PageTitle("Page Descriptions")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApplications)]
    internal sealed class EditPageDescriptionsPage : ApplicationSimplePageBase
    {
        public static string BuildUrl(ApplicationId applicationId) => BuildBaseUrl<EditPageDescriptionsPage>(applicationId.Id);

        protected override void CreateChildControls()
        {
            var application = this.ApplicationInfo;
            var appConfig = ApplicationConfiguration.TryCreate(application) ?? new ApplicationConfiguration();

            var txtBuildPagesText = new MarkdownTextInput { Text = appConfig.BuildPagesText };

            var btnSave = new PostBackButtonLink { InnerText = "Save" };
            btnSave.Click += (s, e) =>
            {
                appConfig.BuildPagesText = AH.NullIf(txtBuildPagesText.Text?.Trim(), string.Empty);
                DB.Applications_EditApplication(
                    Application_Id: this.ApplicationId,
                    Application_Name: application.Application_Name,
                    Application_Description: application.Application_Description,
                    ApplicationGroup_Id: application.ApplicationGroup_Id,
                    ApplicationConfiguration_Xml: appConfig.SerializeToPersistedObjectXml()
                );
                ApplicationCache.Invalidate();
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new SlimFormField("Build pages:", txtBuildPagesText) { HelpText = "Shown at the top of the application's build pages, rendered using Markdown." },
                new ActionButtonContainer(btnSave)
            );
        }
    }
}
