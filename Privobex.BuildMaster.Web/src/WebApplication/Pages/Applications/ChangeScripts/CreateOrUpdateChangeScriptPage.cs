/*
 * Serves a modal page that adds a new database change script or edits an existing one, depending
 * on whether a ScriptId query argument is given. The script is loaded once and shared by the
 * security check, the title, the field prefill, name validation and the save handler, and its
 * application takes precedence over the ApplicationId argument. CreateChildControls builds the
 * release, deployable, name, status and SQL editor fields, checks that the name is unique within
 * the selected release, and on a valid save sends every field to one create-or-update call before
 * closing the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts
{
    [SecuredTaskRequired(BuildMasterSecuredTask.EditChangeScripts)]
    [CanonicalUrl("/change-scripts/edit")]
    [ModalPage(MinimumWidth = 720, MinimumHeight = 550)]
    internal sealed class CreateOrUpdateChangeScriptPage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// Lazy so that the script lookup runs at most once per page instance, although
        /// RealApplicationId, the security interface and CreateChildControls all read it; the value
        /// is null when no ScriptId was supplied.
        /// </summary>
        private readonly Lazy<DatabaseChangeScripts_Extended> getScript;

        public CreateOrUpdateChangeScriptPage()
        {
            this.getScript = new Lazy<DatabaseChangeScripts_Extended>(
                () =>
                {
                    if (this.ScriptId == null)
                        return null;

                    return DB.DatabaseChangeScripts_GetChangeScript(this.ScriptId);
                }
            );
        }

        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ScriptId { get; set; }

        /// <summary>
        /// An existing script's own application wins over the query string; for example, ScriptId=5
        /// belonging to application 3, requested with ApplicationId=7, resolves to 3, while a new
        /// script falls back to ApplicationId, which may be null.
        /// </summary>
        private int? RealApplicationId => this.getScript.Value?.Application_Id ?? this.ApplicationId;

        /// <summary>
        /// The permission check uses the resolved application, so editing a script is authorized
        /// against the application that owns it rather than against whatever ApplicationId was
        /// passed in the URL.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.RealApplicationId;

        public static string BuildUrl(
            int? applicationId = null,
            int? scriptId = null
        )
        {
            return HttpArgumentProvider.BuildUrl<CreateOrUpdateChangeScriptPage>(
                Arg("ApplicationId", applicationId),
                Arg("ScriptId", scriptId)
            );
        }

        protected override void CreateChildControls()
        {
            // When this lookup returns no application, the page throws before building any
            // control.
            var applicationData = DB.Applications_GetApplication(this.RealApplicationId);
            var application = applicationData;
            if (application == null)
                throw new ArgumentException("Invalid application.");

            var script = this.getScript.Value;

            if (script != null)
                this.Title = $"Edit {application.Application_Name} \"{script.Script_Name}\" Database Change Script";
            else
                this.Title = $"Add {application.Application_Name} Database Change Script";

            var ddlReleaseNumber = new ReleasePicker { ApplicationId = application.Application_Id };

            // The "(none)" entry carries an empty value; it is selected for scripts that have no
            // deployable, and it is why the field's visibility test counts more than one item.
            var ddlDeployable = new SelectList
            {
                ID = "ddlDeployable",
                Items = { new SelectListItem("(none)", string.Empty) }
            };
            ddlDeployable.Items.AddRange(
                 from d in DB.Applications_GetDeployables(application.Application_Id).OrderBy(d => d.Deployable_Name)
                 select new SelectListItem(d.Deployable_Name, d.Deployable_Id.ToString())
            );

            var txtName = new ValidatingTextBox
            {
                Required = true,
                ValidatorText = "Script names must be unique per application and release, and there is already a script with this name."
            };

            txtName.ServerValidate += (s, e) =>
            {
                // Keeping the current name, in any letter case, passes without a query, so an edit
                // that does not rename the script cannot collide with itself.
                if (script != null && string.Equals(e.Value, script.Script_Name, StringComparison.OrdinalIgnoreCase))
                {
                    // user can reenter their name
                    e.IsValid = true;
                    return;
                }

                // The lookup uses the release selected at validation time, so moving a script to
                // another release is checked against that release's names, compared
                // case-insensitively ("Init" clashes with "init").
                var changeScripts = DB.DatabaseChangeScripts_GetChangeScripts(this.RealApplicationId, ddlReleaseNumber.SelectedReleaseNumber, YNIndicator.Yes);

                e.IsValid = !changeScripts.Any(scr => string.Equals(scr.Script_Name, txtName.Text, StringComparison.OrdinalIgnoreCase));
            };

            var chkActive = new SimpleCheckBox { Text = "This script is active", Checked = true };

            var txtScript = new SimpleCodeEditor
            {
                ID = "txtScript",
                Width = 670,
                Height = 300,
                Mode = "sqlserver"
            };

            // Only an existing script prefills the fields; a new one keeps the defaults, including
            // an active checkbox that is checked.
            if (script != null)
            {
                ddlReleaseNumber.SelectedReleaseNumber = script.Release_Number;
                ddlDeployable.SelectedValue = script.Deployable_Id?.ToString() ?? string.Empty;
                txtName.Text = script.Script_Name;
                chkActive.Checked = script.Active_Indicator;
                txtScript.Text = script.Script_Text;
            }

            var btnSave = new PostBackButtonLink(
                "Save Change Script",
                () =>
                {
                    // A failed validator returns here without saving, so the modal stays open and
                    // shows the validation message.
                    if (!this.IsValid)
                        return;

                    var scriptId = this.ScriptId;

                    // A null ScriptId creates a script, while a value updates that script. New
                    // scripts are always saved as active because their status field is hidden, as
                    // set further down.
                    DB.DatabaseChangeScripts_CreateOrUpdateChangeScript(
                        applicationId: this.RealApplicationId,
                        releaseNumber: ddlReleaseNumber.SelectedValue,
                        deployableId: AH.ParseInt(ddlDeployable.SelectedValue),
                        scriptName: txtName.Text.Trim(),
                        scriptText: txtScript.Text,
                        activeIndicator: script != null ? chkActive.Checked : true,
                        changeScriptId: scriptId
                    );

                    // The modal closes only after the save call has returned.
                    this.CloseModalWindow();
                }
            );

            this.MainContent.Add(
                new SlimFormField("Release:", ddlReleaseNumber)
                {
                    HelpText = "The release number associated with a change script determines the initial ordering that scripts are executed based on the release sequence. Scripts associated with the same release are ordered by the lexical name of the change script (e.g. \"10. Script Name\" runs before \"2. Script Name\")."
                },
                new SlimFormField("Deployable:", ddlDeployable)
                {
                    Visible = ddlDeployable.Items.Count > 1 || BuildMasterConfig.Legacy.Deployables
                },
                new SlimFormField("Script name:", txtName),
                new SlimFormField("Status:", chkActive)
                {
                    HelpText = "Inactive change scripts cannot be executed against a database provider and cannot be downloaded.",
                    Visible = script != null
                },
                new Div(
                    new Div(new B("Script:"))
                    {
                        Style = "margin: 5px 0;"
                    },
                    new Div(txtScript)
                    {
                        Style = "border: 1px solid #d6d6d6;"
                    }
                ),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
