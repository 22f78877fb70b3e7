/*
 * Modal form that creates an empty text template, global or scoped to an optional application,
 * with its name optionally prefilled from the query string. An unknown application aborts page
 * construction, and the server validator only rejects blank names. Save writes an empty item of
 * type TextTemplate to the default raft under the trimmed name, then closes the modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

#nullable disable

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets
{
    [ModalPage]
    [CanonicalUrl("/scripts/create-text-template")]
    [PageTitle("Create Text Template")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ScriptAssetsCreate)]
    internal sealed class CreateTextTemplateScriptPage : BuildMasterSimplePage, IScopedByApplication
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string Name { get; set; }

        public static string BuildUrl(int? applicationId = null, string name = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateTextTemplateScriptPage>(
                Arg("ApplicationId", applicationId),
                Arg("Name", name)
            );
        }
        protected override void CreateChildControls()
        {
            string appName = null;
            if (this.ApplicationId != null)
            {
                // A nonexistent application id throws rather than falling back to a global
                // template.
                appName = DB.Applications_GetApplication(this.ApplicationId)?.Application_Name;
                if (appName == null) throw new ArgumentException("Invalid application ID.");
                this.Title = "Create " + appName + " Text Template";
            }

            // The pattern allows letters, digits, dashes and underscores, plus an optional .ps1
            // suffix in any letter case; unlike the PowerShell page, no extension is appended
            // here.
            var txtName = new ValidatingTextBox
            {
                Text = this.Name,
                MaxLength = 195,
                Required = true,
                ValidationExpression = @"^[0-9a-zA-Z\-_]+(\.[pP][sS]1)?$",
                ValidatorText = "Text template assets must only contain alphanumeric characters, dashes, or underscores"
            };

            txtName.ServerValidate += (s, e) =>
            {
                // Whitespace-only input fails here; the name is trimmed again in Save before it is
                // stored.
                if (string.IsNullOrWhiteSpace(txtName.Text.Trim()))
                {
                    e.IsValid = false;
                    return;
                }
            };

            var btnSave = new PostBackButtonLink(
                "Save",
                () =>
                {
                    if (!this.IsValid) return;

                    // The item id combines the default raft, the application id and the
                    // TextTemplate type with the trimmed name, and the content written is an empty
                    // string.
                    RaftItems.WriteItem(new RaftItemId(RaftId.DefaultRaftId, this.ApplicationId, RaftItemType.TextTemplate, txtName.Text.Trim()), string.Empty);

                    this.CloseModalWindow();
                }
            );

            this.MainContent.Add(
                new SlimFormField("Name:", txtName),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
