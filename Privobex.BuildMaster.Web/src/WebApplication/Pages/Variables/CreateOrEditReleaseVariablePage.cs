/*
 * Modal page that creates or edits a variable on one release. It looks up the release lazily so
 * the application-level security check can find the owning application. It then finds any existing
 * variable by name, fills the form from it, and on save parses the entered name and value, writes
 * them through the data layer and closes the modal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using StringBuilder = System.Text.StringBuilder;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Variables
{
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.ReleaseConfiguration_Variables_Manage)]
    [CanonicalUrl("/variables/edit-release-variable")]
    internal sealed class CreateOrEditReleaseVariablePage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// The query reads ReleaseId when the value is first requested, not at construction, so it
        /// uses the property value set by then.
        /// </summary>
        Lazy<Releases_Extended> getRelease;

        public CreateOrEditReleaseVariablePage()
        {
            this.getRelease = new Lazy<Releases_Extended>(() => DB.Releases_GetReleaseById(this.ReleaseId));
        }

        /// <summary>
        /// Passing no variableName gives the create form, since a null name matches no existing
        /// variable.
        /// </summary>
        public static string BuildUrl(int releaseId, string variableName = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditReleaseVariablePage>(
                Arg("ReleaseId", releaseId),
                Arg("VariableName", variableName)
            );
        }

        [QueryStringArgument]
        public int ReleaseId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string VariableName { get; set; }

        /// <summary>
        /// Null when no release with ReleaseId exists, through the null-conditional access.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getRelease.Value?.Application_Id;

        protected override void CreateChildControls()
        {
            // The match ignores case, so a URL name "foo" opens variable "FOO"; a null or unknown
            // name leaves variable null and the page in create mode.
            var variable = DB.Variables_GetReleaseVariables(this.ReleaseId)
                .FirstOrDefault(v => string.Equals(v.Variable_Name, this.VariableName, StringComparison.OrdinalIgnoreCase));

            this.Title = variable != null ? "Edit " + variable.Variable_Name + " Release Variable" : "Create Release Variable";

            // Stored values are bytes and are decoded as UTF-8 for the text box; a new variable
            // starts empty.
            var value = variable != null ? PrivobexLib.UTF8Encoding.GetString(variable.Variable_Value) : "";

            var txtName = new SimpleInput { Value = variable?.Variable_Name };
            var txtValue = new ValidatingTextBox { TextMode = TextBoxMode.MultiLine, Rows = 3, Text = value };
            var chkSensitive = new SimpleCheckBox { Text = "Obscure the value of this variable from casual viewing", Checked = variable?.Sensitive_Indicator ?? false };

            var button = new PostBackButtonLink(
                "Save Variable",
                () =>
                {
                    // The stored name, type code and value come from ExtractVariableData's result,
                    // not from the raw text typed into the form.
                    var varprops = Privobex.BuildMaster.Util.Variables.ExtractVariableData(txtName.Value, txtValue.Text);
                    DB.Variables_CreateOrUpdateReleaseVariable(
                        this.ReleaseId,
                        varprops.Name.Name,
                        varprops.VariableTypeCode,
                        varprops.Value,
                        chkSensitive.Checked,
                        false
                    );
                    // Runs only after the save call returns, so the modal stays open if the save
                    // throws.
                    this.CloseModalWindow();
                }
            );

            this.MainContent.Add(
                new SlimFormField("Name:", txtName),
                new SlimFormField("Value:", txtValue),
                new SlimFormField("Sensitive:", chkSensitive),
                new ActionButtonContainer(
                    button,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
