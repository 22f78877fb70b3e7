/*
 * Modal form that creates a new release note or edits an existing one, optionally tying it to a
 * build of the release. A positive SequenceNumber from the query string switches the page to edit
 * mode and preloads the note's build and text; otherwise the optional BuildNumber preselects a
 * build. On a valid postback the text and selected build go to a single create-or-update call,
 * which receives the sequence number as given, and the modal closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.PageFree.HtmlControlTree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    /// <summary>
    /// Defines the interface for the release note creation and editing page.
    /// </summary>
    [ModalPage]
    [ApplicationCanonicalUrl("/releases/edit-note")]
    [Tag("releases")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditReleaseNotes)]
    internal sealed class EditReleaseNotePage : ReleasePageBase
    {
        [QueryStringArgument(IsOptional = true)]
        public string BuildNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? SequenceNumber { get; set; }

        public static string BuildUrl(int applicationId, string releaseNumber, string buildNumber = null, int? sequenceNumber = null)
        {
            return BuildBaseUrl<EditReleaseNotePage>(applicationId, Arg("ReleaseNumber", releaseNumber), Arg("BuildNumber", buildNumber), Arg("SequenceNumber", sequenceNumber));
        }

        protected override void CreateChildControls()
        {
            // Edit mode needs a sequence number above zero; null, 0 or a negative value all mean
            // create, e.g. SequenceNumber=3 edits note 3 while an absent argument creates a new
            // note.
            var editing = this.SequenceNumber != null && this.SequenceNumber > 0;
            this.Title = (editing ? "Edit" : "Create") + " Note";

            var release = DB.Releases_GetReleaseSlim(this.ApplicationId, this.ReleaseNumber);

            var ddlBuild = new SelectList();

            // The first entry, with an empty value, represents no build.
            ddlBuild.Items.Add(new SelectListItem("(none)", string.Empty));
            // Builds are grouped by status name and then ordered by sequence; each item shows the
            // build number, carries the build id as its value and also receives the status name.
            ddlBuild.Items.AddRange(DB.Builds_GetBuilds(this.ApplicationId, this.ReleaseNumber, null, null).OrderBy(b => b.BuildStatus_Name).ThenBy(b => b.Build_Sequence).Select(b => new SelectListItem(b.Build_Number, b.Build_Id.ToString(), false, b.BuildStatus_Name)));

            var txtNotes = new ValidatingTextBox
            {
                Rows = 8,
                TextMode = TextBoxMode.MultiLine,
                Required = true
            };

            if (editing)
            {
                var note = DB.Releases_GetReleaseNote(release.Release_Id, this.SequenceNumber.Value);
                ddlBuild.SelectedValue = note.Build_Id.ToString();
                txtNotes.Text = note.Notes_Text;
            }
            else
            {
                var build = DB.Builds_GetBuildSlim(this.ApplicationId, this.ReleaseNumber, this.BuildNumber);
                // The null-conditional covers a lookup that yields no build, assigning null
                // instead of throwing.
                ddlBuild.SelectedValue = build?.Build_Id.ToString();
            }

            var btnEdit = new PostBackButtonLink { InnerText = "Save Note" };
            btnEdit.Click += (s, e) =>
            {
                // Required on txtNotes makes an empty note fail validation, so nothing is saved.
                if (!this.IsValid)
                    return;

                DB.Releases_CreateOrUpdateReleaseNote(release.Release_Id, txtNotes.Text, ddlBuild.SelectedValue.ParseInt(), this.SequenceNumber);
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new SlimFormField("Release:", new LiteralHtml(this.ReleaseNumber, true)),
                new SlimFormField("Build:", ddlBuild),
                new SlimFormField("Notes:", txtNotes),
                new ActionButtonContainer(btnEdit, new CloseModalButtonLink())
            );
        }
    }
}
