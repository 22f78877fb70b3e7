/*
 * Builds a modal form that either adds a new database change script to an application or edits an
 * existing one, chosen by whether ScriptId is supplied. CreateChildControls loads the application
 * and the optional script once, then builds the form controls; the validators and the save handler
 * are closures over those controls and the loaded script. Saving an existing script updates its
 * settings and stores uploaded text only when it had none yet, while a new script is created with
 * the decoded file text. GetScriptText turns the uploaded bytes into a string.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.IO;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts
{
    [SecuredTaskRequired(SecuredTask.DatabaseChangeScripts_EditChangeScript)]
    [ModalPage]
    [Tag("databases")]
    [ApplicationCanonicalUrl("/change-scripts/edit")]
    [Tag("change-scripts")]
    internal sealed class EditChangeScriptModalPage : ApplicationPageBase
    {
        /// <summary>
        /// Null puts the page in add mode and leaves script null below; a value makes it edit that
        /// script.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ScriptId { get; set; }

        public override ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq171; }
        }

        public static string BuildUrl(int applicationId, int? scriptId = null)
        {
            return BuildBaseUrl<EditChangeScriptModalPage>(applicationId, Arg("ScriptId", scriptId));
        }

        protected override void CreateChildControls()
        {
            // The same result also supplies the deployables listed further down, so one call feeds
            // both the title and the deployable list.
            var applicationData = StoredProcs.Applications_GetApplication(this.ApplicationId).Execute();
            var application = applicationData.Applications_Extended.FirstOrDefault();

            // Stops building the page when the application id matches no row, rather than
            // rendering a form with no application.
            if (application == null)
                throw new ArgumentException("Invalid application.");

            // In add mode no lookup is made, and every "script == null" test below then picks the
            // new-script behaviour.
            var script = ScriptId == null ? null : StoredProcs.DatabaseChangeScripts_GetChangeScript(this.ApplicationId, this.ScriptId).Execute();

            this.Title = script != null ? string.Format("Edit {0} \"{1}\" Database Change Script", application.Application_Name, script.Script_Name) : string.Format("Add New {0} Database Change Script", application.Application_Name);

            // Release and deployable are locked once the script has a last execution id, the same
            // test that shows the "already been run" box.
            var ddlReleaseNumber = new DropDownList
            {
                Enabled = script == null || script.LastExecuted_ScriptExecution_Id == null
            };
            // Each item's value is the bare release number, which is what the save calls and the
            // name check send. In edit mode the script's current release is preselected.
            ddlReleaseNumber.Items.AddRange(
                StoredProcs.Releases_GetReleases(this.ApplicationId, null, null).Execute()
                .Select(
                    r => new ListItem(r.Release_Number + Util.ConcatNE(" (", r.Release_Name, ")"), r.Release_Number)
                    {
                        Selected = script != null && script.Release_Number == r.Release_Number
                    }
                )
                .ToArray());

            var ddlDeployable = new DropDownList()
            {
                Enabled = script == null || script.LastExecuted_ScriptExecution_Id == null
            };
            // The value is the deployable id as text, parsed back with int.Parse when saving.
            ddlDeployable.Items.AddRange(
                applicationData.Deployables_Extended.Select(
                    d => new ListItem(d.Deployable_Name, d.Deployable_Id.ToString())
                    {
                        Selected = script != null && script.Deployable_Id == d.Deployable_Id
                    })
                .ToArray());

            var txtName = new ValidatingTextBox
            {
                Width = 300,
                Required = true,
                MaxLength = 50,
                Text = script != null ? script.Script_Name : string.Empty
            };
            // Rejects a name already used by another change script in the currently selected
            // release, ignoring case.
            txtName.ServerValidate += (s, e) =>
            {
                // Keeping the current name passes without a lookup even if only its case changed,
                // e.g. "Init" resubmitted as "INIT".
                if (script != null && string.Equals(e.Value, script.Script_Name, StringComparison.OrdinalIgnoreCase))
                {
                    e.IsValid = true;
                    return;
                }

                var changeScripts = StoredProcs.DatabaseChangeScripts_GetChangeScripts(this.ApplicationId, ddlReleaseNumber.SelectedValue, "Y", null).Execute();
                // Any case-insensitive match in the list makes the name invalid.
                e.IsValid = !changeScripts.Any(scr => string.Equals(scr.Script_Name, txtName.Text, StringComparison.OrdinalIgnoreCase));
            };

            var chkActive = new CheckBox
            {
                Text = "Active",
                Checked = script != null ? script.Active_Indicator == "Y" : true
            };

            // The upload is offered only while no script text is stored; its Visible flag then
            // serves as "a file is expected" for the validator and the save handler.
            var ctlSqlFile = new FileUpload
            {
                Visible = script == null || string.IsNullOrEmpty(script.Script_Text),
                Width = 250
            };

            var validScriptFile = new StyledCustomValidator();
            // A file is required only while the upload control is shown; when it is hidden this
            // check always passes.
            validScriptFile.ServerValidate += (s, e) => e.IsValid = !ctlSqlFile.Visible || ctlSqlFile.HasFile;

            var ddlEncoding = new EncodingPicker();

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save Change Script",
                CausesValidation = true
            };
            btnSave.Click += (s, e) =>
            {
                // Leaves the form open when the name or file validator failed, so nothing is
                // written.
                if (!this.IsValid)
                    return;

                if (script != null)
                {
                    // The edit call sends no script text, so an existing script's text stays as it
                    // is; a script without text gets the uploaded file's text, decoded as for a new one.
                    StoredProcs.DatabaseChangeScripts_EditChangeScript(script.Application_Id, script.Script_Id, ddlReleaseNumber.SelectedValue, int.Parse(ddlDeployable.SelectedValue), txtName.Text, chkActive.Checked ? YN.Yes : YN.No).ExecuteNonQuery();
                    // Same visibility test as the validator, so a file was required here whenever
                    // this branch runs.
                    if (ctlSqlFile.Visible)
                        DB.AdminEdit_EditChangeScript(script.Script_Id, GetScriptText(ctlSqlFile.FileBytes, ddlEncoding.SelectedEncoding));
                }
                else
                {
                    // New scripts always show the upload control, so the file validator has
                    // already ensured FileBytes holds an uploaded file.
                    StoredProcs.DatabaseChangeScripts_CreateNewChangeScript(this.ApplicationId, ddlReleaseNumber.SelectedValue, int.Parse(ddlDeployable.SelectedValue), txtName.Text, GetScriptText(ctlSqlFile.FileBytes, ddlEncoding.SelectedEncoding), chkActive.Checked ? YN.Yes : YN.No, null).Execute();
                }

                CloseModalWindow(false);
            };

            // The box appears under the same condition that disables the release and deployable
            // lists.
            this.MainContent.Add(
            new InfoBox
            {
                Visible = script != null && script.LastExecuted_ScriptExecution_Id != null,
                BoxType = InfoBox.InfoBoxTypes.INFORMATION,
                Controls =
                    {
                        new LiteralControl("This script has already been run; edit options are limited.")
                    }
            },
            new FormFieldGroup(
                "Release Number",
                "The release associated with the change script. The script will be run once per environment based on the release.",
                false,
                new StandardFormField(
                    "Release Number:",
                    ddlReleaseNumber
                )
            ),
            new FormFieldGroup(
                "Deployable",
                "The deployable associated with the change script.",
                false,
                new StandardFormField(
                    "Deployable:",
                    ddlDeployable
                )
            ),
            new FormFieldGroup(
                "Name",
                "The name of the change script.",
                false,
                new StandardFormField(
                    "Name:",
                    txtName
                )
            ),
            new FormFieldGroup(
                "Status",
                "Inactive change scripts cannot be executed against a database provider and cannot be downloaded.",
                false,
                new StandardFormField(
                    string.Empty,
                    chkActive
                )
            ),
            new FormFieldGroup(
                "Script",
                "The code to be executed.",
                script == null || string.IsNullOrEmpty(script.Script_Text),
                new StandardFormField(
                    "File:",
                    ctlSqlFile,
                    new LiteralControl("<em>Already uploaded.</em>") { Visible = (script != null && !string.IsNullOrEmpty(script.Script_Text)) },
                    validScriptFile
                )
            ),
            new FormFieldGroup(
                "Encoding",
                "The encoding of the uploaded file.",
                true,
                new StandardFormField(
                    "Encoding:",
                    ddlEncoding
                )
            )
            {
                Visible = script == null || string.IsNullOrEmpty(script.Script_Text)
            },
            new ActionButtonContainer(
                btnSave,
                new CloseModalButtonLink()
            )
            );
        }

        /// <summary>
        /// A null encoding sends the bytes through StreamReader, which detects a UTF-8, UTF-16 or
        /// UTF-32 byte-order mark, drops it, and otherwise reads as UTF-8. A given encoding decodes
        /// the bytes directly, and Encoding.GetString keeps any byte-order mark as a leading
        /// character.
        /// </summary>
        private static string GetScriptText(byte[] fileBytes, Encoding encoding)
        {
            if (encoding == null)
            {
                using (var ms = new SlimMemoryStream(fileBytes, false))
                using (var read = new System.IO.StreamReader(ms, detectEncodingFromByteOrderMarks: true))
                {
                    return read.ReadToEnd();
                }
            }
            else
            {
                return encoding.GetString(fileBytes);
            }
        }
    }
}
