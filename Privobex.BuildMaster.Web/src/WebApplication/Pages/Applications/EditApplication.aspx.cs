/*
 * Lets a user edit an application's name, description and group, and shows the application's
 * settings tabs and variable summary. The form is filled from the cached application row. A
 * server-side validator rejects a name that another application already uses. On a valid postback
 * the edit is saved, and the application and privilege caches are cleared.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [CanonicalUrl("/settings")]
    [PageTitle("Basic Application Settings")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Settings)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApplications)]
    internal sealed class EditApplicationPage : BuildMasterSimplePage, IApplicationHandler
    {
        public ApplicationId ApplicationId
        {
            get;
            set;
        }

        public static string BuildUrl(int applicationId)
        {
            return BuildMasterSimplePage.BuildUrlBase<EditApplicationPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // This row fills the form, and the validator closure below also uses its name as the
            // current name to compare against.
            var app = ApplicationCache.GetApplication(this.ApplicationId);

            var txtApplicationName = new ValidatingTextBox
            {
                Required = true,
                Text = app.Application_Name
            };

            txtApplicationName.ServerValidate += (s, e) =>
            {
                // Keeping the current name, in any letter case, is always valid. Any other name
                // must match no application, ignoring case. For example, renaming "Web" to "WEB"
                // passes, but renaming it to "api" fails when an application "API" exists.
                e.IsValid = string.Equals(e.Value, app.Application_Name, StringComparison.OrdinalIgnoreCase)
                    || !ApplicationCache.GetApplications(true).Where(v => v.Application_Name.Equals(e.Value, StringComparison.OrdinalIgnoreCase)).Any();
            };

            var txtApplicationDescription = new MarkdownTextInput { Text = app.Application_Description };
            var ddlApplicationGroup = new ApplicationGroupPicker { Text=app.ApplicationGroup_Name};

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save Basic Settings"
            };
            btnSave.Click += (s, e) =>
            {
                // Stops the save if any validator on the page failed, including the name check
                // above.
                if (!this.IsValid)
                    return;

                // The values come from the posted controls, not from the cached row, so the saved
                // name is the one that just passed validation.
                Data.DB.Applications_EditApplication(this.ApplicationId, txtApplicationName.Text, txtApplicationDescription.Text, ddlApplicationGroup.GetOrCreateApplicationGroup(), null, null, null, null);
                // The cached applications and user privileges are dropped after the edit so the
                // change is picked up on later requests.
                ApplicationCache.Invalidate();
                Privobex.BuildMaster.Web.Security.WebUserContext.InvalidateCache();
            };

            // The variable summary sits below the save button and is not part of what the button
            // saves.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new ApplicationSettingsTabs(ApplicationSettingsTabs.SelectedTab.NameAndVariables, this.ApplicationId),
                    new TitledContainer("Basic Settings",
                        new SlimFormField("Application name:", txtApplicationName),
                        new SlimFormField("Application description:", txtApplicationDescription) { HelpText = "Application description is rendered using Markdown." },
                        new SlimFormField("Group membership:", ddlApplicationGroup)
                        ) { Style="width: 100%; float: left; margin-right: 20px;"},
                    new Div(" ") { Style = "clear: both; " },
                    new ActionButtonContainer(btnSave),
                    new Div(new VariableSummary(applicationId:this.ApplicationId)) { Style="width: 100%; float: left; margin-bottom: 50px;"}
                )
            );
        }
    }
}
