/*
 * Modal form that creates an empty PowerShell script asset, either global or scoped to the
 * application given in the query string. CreateChildControls first resolves the optional
 * application. It then builds a name box whose server validator normalizes the name and rejects
 * duplicates, and a Save button that repeats the same normalization before storing the script with
 * no content and closing the modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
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
    [CanonicalUrl("/scripts/create-powershell")]
    [PageTitle("Create PowerShell Script")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ScriptAssetsCreate)]
    internal sealed class CreatePowerShellScriptPage : BuildMasterSimplePage, IScopedByApplication
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        public static string BuildUrl(int? applicationId = null)
        {
            return HttpArgumentProvider.BuildUrl<CreatePowerShellScriptPage>(
                Arg("ApplicationId", applicationId)
            );
        }
        protected override void CreateChildControls()
        {
            string appName = null;
            // An id that matches no application stops page construction with an exception instead
            // of creating a script without an application.
            if (this.ApplicationId != null)
            {
                appName = DB.Applications_GetApplication(this.ApplicationId)?.Application_Name;
                if (appName == null) throw new ArgumentException("Invalid application ID.");
                this.Title = "Create " + appName + " PowerShell Script";
            }

            var txtName = new ValidatingTextBox
            {
                MaxLength = 195,
                Required = true,
                ValidationExpression = @"^[0-9a-zA-Z\-_]+(\.[pP][sS]1)?$",
                ValidatorText = "Scripts assets must only contain alphanumeric characters, dashes, or underscores"
            };

            txtName.ServerValidate += (s, e) =>
            {
                // Trimming comes before every check so that the duplicate lookup and the saved
                // name agree. The regular expression accepts letters, digits, dashes and
                // underscores, with an optional .ps1 suffix in any case.
                var name = txtName.Text.Trim();
                if (string.IsNullOrWhiteSpace(name))
                {
                    e.IsValid = false;
                    return;
                }

                // Example: "build" becomes "build.ps1", while "Build.PS1" is kept as typed because
                // the comparison ignores case.
                if (!name.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase))
                {
                    name += ".ps1";
                }

                // ensure this is a unique name
                if (DB.ScriptAssets_GetScriptByName(name, this.ApplicationId) != null)
                {
                    e.IsValid = false;
                    return;
                }
            };

            var btnSave = new PostBackButtonLink(
                "Save",
                () =>
                {
                    // IsValid reflects the validator above, so a blank or already-used name stops
                    // here before the insert.
                    if (!this.IsValid) return;

                    // This must stay identical to the normalization in the validator; otherwise
                    // the uniqueness check would test a different name from the one saved.
                    var name = txtName.Text.Trim();
                    if (!name.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase))
                    {
                        name += ".ps1";
                    }

                    DB.ScriptAssets_CreateOrUpdateScript(name, this.ApplicationId, []);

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
