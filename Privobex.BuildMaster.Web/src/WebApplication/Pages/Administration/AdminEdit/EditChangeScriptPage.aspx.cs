/*
 * Shows a modal form for choosing an application and one of its database change scripts, then
 * editing that script's SQL text and saving it. All selection state lives in the query string.
 * Each dropdown change redirects to a new URL built by BuildUrl, so CreateChildControls rebuilds
 * the form from ApplicationId and ScriptId on every request. The anyScripts flag, computed from
 * the chosen application's script list, decides which controls are visible. Saving writes the
 * editor text back to the script named by ScriptId and closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster;
using Privobex.Web.Controls.SimpleHtml;
using ButtonLinks = Privobex.Web.Controls.ButtonLinks;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AdminEdit
{
    [ModalPage]
    [Tag("configuration")]
    [CanonicalUrl("/administration/edit/edit-change-script")]
    [PageTitle("Edit Change Script")]
    [SecuredTaskRequired(SecuredTask.Manage_GlobalAdministration)]
    internal sealed class EditChangeScriptPage: BuildMasterPage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ScriptId { get; set; }

        /// <summary>
        /// Either argument may be null. For example, BuildUrl(5) carries only an application, which
        /// is what the application picker uses to clear any script choice.
        /// </summary>
        public static string BuildUrl(int? applicationId = null, int? scriptId = null)
        {
            return BuildBaseUrl<EditChangeScriptPage>(
                Arg("ApplicationId", applicationId),
                Arg("ScriptId", scriptId)
            );
        }

        protected override void CreateChildControls()
        {
            var ddlApplication = new ApplicationPicker()
            {
                AutoPostBack = true
            };
            // The picker's selection is restored from the query string when the control
            // initializes, since each change produces a fresh page load.
            ddlApplication.Init += (s, e) => ddlApplication.SelectedApplicationId = this.ApplicationId;
            // The redirect passes no script id, so a script chosen under the previous application
            // is dropped.
            ddlApplication.SelectedIndexChanged += (s, e) => this.Response.Redirect(BuildUrl(ddlApplication.SelectedApplicationId));

            bool anyScripts = false;

            // The leading blank item stays selected when ScriptId matches none of the listed
            // scripts.
            var ddlScripts = new DropDownList()
            {
                AutoPostBack = true,
                Items =
                {
                    new ListItem("")
                }
            };
            if (this.ApplicationId != null)
            {
                var scripts = DB.DatabaseChangeScripts_GetChangeScripts(
                    Application_Id: this.ApplicationId);

                // Each item's value is the script id as text, which the redirect below parses back
                // into an int.
                ddlScripts.Items.AddRange(scripts.Select(s => new ListItem(s.Script_Name, s.Script_Id.ToString())
                {
                    Selected = s.Script_Id == this.ScriptId
                }).ToArray());

                // This stays false when no application is chosen, which hides the editor, the save
                // button and the script field.
                anyScripts = scripts.Any();
            }
            ddlScripts.SelectedIndexChanged += (s, e) => this.Response.Redirect(BuildUrl(this.ApplicationId, Util.Int.ParseN(ddlScripts.SelectedValue)));

            var txtScript = new CodeTextBox()
            {
                ID = "txtScript",
                Width = Unit.Percentage(100),
                Height = 415,
                Visible = this.ScriptId != null && anyScripts,
                Mode = "sql"
            };

            var lbSave = new ButtonLinks.PostBackButtonLink()
            {
                InnerText = "Save Change Script",
                Visible = anyScripts
            };
            // The save handler writes to the ScriptId from the query string and not to the
            // dropdown's current value. This relies on every dropdown change having already
            // redirected.
            lbSave.Click += (s, e) =>
            {
                DB.AdminEdit_EditChangeScript(
                    Script_Id: this.ScriptId,
                    Script_Text: txtScript.Text
                );
                this.CloseModalWindow();
            };

            // The script text is loaded whenever ScriptId is set, even when the editor is hidden.
            if (this.ScriptId != null)
            {
                var script = DB.DatabaseChangeScripts_GetChangeScript(
                    Script_Id: this.ScriptId
                );

                txtScript.Text = script.Script_Text;
            }

            // Once an application is chosen, the script field and the "no scripts" notice are
            // mutually exclusive because both depend on anyScripts.
            this.MainContent.Add(
                new SlimFormField("Application:", ddlApplication),
                new SlimFormField("Change script:", ddlScripts)
                {
                    Visible = anyScripts && this.ApplicationId != null
                },
                new InfoBox(InfoBox.InfoBoxTypes.Information,
                    new P("There are no change scripts for the selected application.")
                )
                {
                    Visible = this.ApplicationId != null && !anyScripts
                },
                txtScript,
                new ActionButtonContainer(lbSave, new ButtonLinks.CloseModalButtonLink())
            );
        }
    }
}
