/*
 * Serves a pop-up form that adds or edits one release note, keyed by the releaseNumber and seq
 * query values, where a sequence of zero means a new note. On first load it fills the build and
 * environment lists from the release's builds and its workflow steps, each list headed by an empty
 * item. It then preselects values from the stored note or from the buildNumber and environmentId
 * query values. On save the custom validator must pass, then one stored procedure creates or
 * updates the note and the window closes.
 */
using System;
using System.Data;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls.SimpleControls;

using ISDB = Privobex.BuildMaster.Data.StoredProcs;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases
{
    [Tag("releases")]
    public partial class EditNote : HereticalPopUpPageBase
    {
        private string ReleaseNumber
        {
            get { return this.Request.QueryString["releaseNumber"]; }
        }

        private int SequenceNumber
        {
            get { return this.parseQueryStringId("seq"); }
        }

        public EditNote()
        {
            // Load is wired here, so every request, postback or not, runs EditNote_Load.
            this.Load += this.EditNote_Load;
        }

        private void EditNote_Load(object sender, EventArgs e)
        {
            if (this.SequenceNumber == 0)
                this.btnSave.Text = "Add Note";

            // Lists are filled only on the first request; on postback ASP.NET view state restores
            // their items and selection.
            if (!this.IsPostBack)
            {
                var rel = ISDB.Releases_GetRelease(this.ApplicationId, this.ReleaseNumber).ExecuteDataRow();

                // The empty first item lets a note stay unattached to a build; the validator
                // relies on it sitting at index 0 and the save relies on its value being empty.
                this.ddlBuild.Items.Add(string.Empty);
                foreach (DataRow row in ISDB.Builds_GetBuilds(this.ApplicationId, this.ReleaseNumber, null, null).ExecuteDataTable().Rows)
                    this.ddlBuild.Items.Add(new System.Web.UI.WebControls.ListItem { Value = row["Build_Number"].ToString(), Text = "Build " + row["Build_Number"].ToString() });

                this.ddlPromotion.Items.Add(string.Empty);
                // The environments offered are the steps of the workflow that the release's
                // Workflow_Id points to.
                var dsWorkflow = ISDB.Workflows_GetWorkflow((int)rel["Workflow_Id"]).ExecuteDataSet("Workflows_Extended", "WorkflowSteps_Extended");
                foreach (DataRow row in dsWorkflow.Tables["WorkflowSteps_Extended"].Rows)
                    this.ddlPromotion.Items.Add(new System.Web.UI.WebControls.ListItem { Value = row["Environment_Id"].ToString(), Text = row["Environment_Name"].ToString() });

                this.txtReleaseNumber.Text = rel["Release_Name"].ToString();

                if (this.SequenceNumber > 0)
                {
                    //edit
                    var note = ISDB.Releases_GetReleaseNote(this.ApplicationId, this.ReleaseNumber, this.SequenceNumber).ExecuteDataRow();

                    // A DBNull field leaves the empty item selected.
                    if (!Convert.IsDBNull(note["Build_Number"])) this.ddlBuild.SelectedValue = note["Build_Number"].ToString();
                    if (!Convert.IsDBNull(note["Environment_Id"])) this.ddlPromotion.SelectedValue = note["Environment_Id"].ToString();
                    this.txtNotes.Text = note["Notes_Text"].ToString();
                }
                else
                {
                    //new
                    if (!string.IsNullOrEmpty(this.Request.QueryString["buildNumber"]))
                        this.ddlBuild.SelectedValue = this.Request.QueryString["buildNumber"];

                    if (!string.IsNullOrEmpty(this.Request.QueryString["environmentId"]))
                        this.ddlPromotion.SelectedValue = this.Request.QueryString["environmentId"];
                }
            }
        }

        protected void vcst_ddlBuild_ServerValidate(object sender, System.Web.UI.WebControls.ServerValidateEventArgs e)
        {
            // An environment may be chosen only together with a build: with no environment (index
            // 0) anything passes, otherwise a build other than the empty item is required.
            e.IsValid = (this.ddlPromotion.SelectedIndex == 0) || (this.ddlBuild.SelectedIndex > 0);
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Returns early when any validator on the page failed, including the build/environment
            // rule above.
            if (!this.IsValid)
                return;

            // NullIf turns a zero sequence into null and an empty build value into null, so a new
            // note is saved with no sequence number and a note without a build is saved with a
            // null build.
            ISDB.Releases_CreateOrUpdateReleaseNote(
                this.ApplicationId,
                this.ReleaseNumber,
                Util.NullIf(this.SequenceNumber, 0),
                Util.NullIf(this.ddlBuild.SelectedValue, string.Empty),
                Util.Int.ParseN(this.ddlPromotion.SelectedValue),
                this.txtNotes.Text
                ).ExecuteNonQuery();

            // The window closes only after the stored procedure has run.
            this.CloseWindow(true);
        }

        protected override SecuredTask[] TasksPerformed
        {
            // Both tasks are listed because the same page serves adding and editing.
            get { return new[] { SecuredTask.Release_AddReleaseNote, SecuredTask.Release_EditReleaseNote, }; }
        }

    }
}
