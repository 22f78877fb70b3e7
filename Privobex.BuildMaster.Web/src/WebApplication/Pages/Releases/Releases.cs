/*
 * Modal pages that act on one release: pinning a configuration file version, cancelling or
 * restoring the release, and deleting, creating or editing release notes. Each derives from
 * ReleasePage, reads the release through ReleaseModel or ReleaseId, and builds its form in
 * CreateChildControls. A postback button's click handler calls one DB procedure with the form's
 * values and then closes the modal window. Each static BuildUrl writes query-string arguments
 * whose names match the QueryStringArgument properties, plus ReleaseId read by the base page, so
 * URL and properties must be changed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Releases
{
    [ModalPage(MinimumWidth = 450, MinimumHeight = 300)]
    [CanonicalUrl("/releases/set-configuration-file-version")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Releases_ViewReleases)]
    [SecuredTaskRequired(BuildMasterSecuredTask.Release_ModifyReleaseConfigurationFileTemplates)]
    internal sealed class SetReleaseConfigurationFileVersion : ReleasePage
    {
        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        /// <summary>
        /// The argument names must stay in step with ConfigurationFileId and the base page's
        /// ReleaseId, or the page will not receive them.
        /// </summary>
        public static string BuildUrl(int releaseId, int configurationFileId)
        {
            return HttpArgumentProvider.BuildUrl<SetReleaseConfigurationFileVersion>(
                Arg("ReleaseId", releaseId),
                Arg("ConfigurationFileId", configurationFileId)
            );
        }
        protected override void CreateChildControls()
        {
            var release = ReleaseModel.Release;
            this.Title = "Set Release " + release.Release_Name + " Configuration File";

            // Versions are listed newest first, keyed by the version number as text and labelled
            // "number: created date", so version 3 becomes key "3" with text starting "3: ".
            var versions = DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, YNIndicator.Yes).ConfigurationFileVersions_Combined
                .OrderByDescending(v => v.Version_Number)
                .Select(v => new KeyValuePair<string, string>(v.Version_Number.ToString(), v.Version_Number + ": " + WUtil.FormatUtcDateTime(v.Version_CreatedOn_Date)))
                .ToList();

            var ddlVersion = new SelectList() { ID = "ddlVersion1" };
            // The empty-valued first item stands for "latest"; on save its value goes through
            // AH.ParseInt like any version number.
            ddlVersion.Items.Add(new SelectListItem("Use latest version", ""));
            ddlVersion.Items.AddRange(versions.Select(v => new SelectListItem(v.Value, v.Key)));

            // An existing pin for this file preselects its version number, which matches one of
            // the keys built above.
            var rcff = ReleaseModel.ReleaseConfigurationFiles.FirstOrDefault(rcf => rcf.ConfigurationFile_Id == this.ConfigurationFileId);

            if (rcff != null)
                ddlVersion.SelectedValue = rcff.Version_Number.ToString();

            var btnSave = new PostBackButtonLink();
            btnSave.InnerText = "Save ";
            btnSave.Click += (s, e) =>
            {
                // The procedure takes the application id and release number, not the release id,
                // together with the parsed version.
                DB.Releases_SetConfigurationFileVersion(release.Application_Id, release.Release_Number, this.ConfigurationFileId, AH.ParseInt(ddlVersion.SelectedValue));
                this.CloseModalWindow();
            };

            base.MainContent.Add(
                new SlimFormField("Configuration file version:", ddlVersion),

                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }

    [ModalPage]
    [CanonicalUrl("/releases/cancel-release")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageRelease)]
    internal sealed class CancelReleasePage : ReleasePage
    {
        public static string BuildUrl(int releaseId)
        {
            return HttpArgumentProvider.BuildUrl<CancelReleasePage>(Arg("ReleaseId", releaseId));
        }
        protected override void CreateChildControls()
        {
            var release = this.ReleaseModel.Release;
            // A null release gives a bare title and, since the null status is not Active, falls
            // into the error box below rather than throwing.
            this.Title = "Cancel Release " + release?.Release_Name;
            if (release?.ReleaseStatus_Name != ReleaseStatus.Active)
            {
                base.MainContent.Add(InfoBox.Error("Cannot cancel a release that is not active."));
                return;
            }

            var txtReason = new ValidatingTextBox
            {
                Rows = 5,
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                DefaultText = "Unspecified",
                MaxLength = 500
            };

            var btnCancel = new PostBackButtonLink
            {
                InnerText = "Cancel Release " + release.Release_Name,
                Class = "button solid orange"
            };
            btnCancel.Click += (s, e) =>
            {
                // The release is cancelled by application id and release number, and the reason
                // text is stored with it.
                DB.Releases_CancelRelease(
                    release.Application_Id,
                    release.Release_Number,
                    txtReason.Text
                );

                this.CloseModalWindow(closingAction: true);
            };

            // The note about change scripts appears only when the change-script query for this
            // release returns any row.
            base.MainContent.Add(
                new SlimFormField("Cancellation reason:", txtReason),
                new InfoBox(InfoBoxType.Information, new P("Change scripts and configuration files for this release will remain active and will be deployed with your next release unless you explicitly delete them.")) { Visible = DB.DatabaseChangeScripts_GetChangeScripts(release.Application_Id, release.Release_Number, false, 1).Any() },
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(new ButtonLink(PurgeReleasePage.BuildUrl(release.Release_Id), "Purge Release...") { Class = "button solid red" })
                    {
                        // Purging is offered only to users allowed to delete releases; cancelling
                        // needs the right to manage the release, as the overview's Cancel button.
                        Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Releases_DeleteReleases)
                    },
                    btnCancel,
                    new CloseModalButtonLink { InnerText = "Keep Active" }
                )
            );
        }
    }

    [ModalPage]
    [PageTitle("Delete Note")]
    [CanonicalUrl("/releases/delete-note")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Release_Edit)]
    internal sealed class DeleteReleaseNotePage : ReleasePage
    {
        [QueryStringArgument]
        public int SequenceNumber { get; set; }

        public static string BuildUrl(int releaseId, int sequenceNumber)
        {
            return HttpArgumentProvider.BuildUrl<DeleteReleaseNotePage>(
                Arg("ReleaseId", releaseId),
                Arg("SequenceNumber", sequenceNumber)
            );
        }

        protected override void CreateChildControls()
        {
            var btnDelete = new PostBackButtonLink { InnerText = "Yes, delete note" };
            btnDelete.Click += (s, e) =>
            {
                // The note is identified only by the release id and sequence number from the query
                // string; no read happens before the delete.
                DB.Releases_DeleteReleaseNote(this.ReleaseId, this.SequenceNumber);
                this.CloseModalWindow(false);
            };

            base.MainContent.Add(
                new InfoBox(InfoBoxType.Warning, new P("Are you sure you want to delete this note?")),
                new ActionButtonContainer(btnDelete, new CloseModalButtonLink())
            );
        }
    }

    [ModalPage]
    [CanonicalUrl("/releases/edit-note")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Release_Edit)]
    internal sealed class EditReleaseNotePage : ReleasePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int BuildId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? SequenceNumber { get; set; }

        public static string BuildUrl(int releaseId, int? buildId = null, int? sequenceNumber = null)
        {
            return HttpArgumentProvider.BuildUrl<EditReleaseNotePage>(
                Arg("ReleaseId", releaseId),
                Arg("BuildId", buildId),
                Arg("SequenceNumber", sequenceNumber)
            );
        }

        protected override void CreateChildControls()
        {
            // With a nullable SequenceNumber, null > 0 is false, so a missing, zero or negative
            // number all mean create mode.
            var editMode = this.SequenceNumber > 0;

            this.Title = (editMode ? "Edit" : "Create") + " Note";

            var release = ReleaseModel.Release;

            var ddlBuild = new SelectList();
            ddlBuild.Items.Add(new SelectListItem("(none)", string.Empty));
            // Builds are grouped in the dropdown by status name and ordered by status, then by
            // sequence; each value is the build id, and "(none)" has an empty value.
            ddlBuild.Items.AddRange(
                from b in DB.Builds_GetBuilds(release.Application_Id, release.Release_Number, null, (int?)null)
                orderby b.BuildStatus_Name, b.Build_Sequence
                select new SelectListItem(b.Build_Number, b.Build_Id.ToString(), @group: b.BuildStatus_Name)
            );

            var txtNotes = new ValidatingTextBox { Rows = 8, TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine, Required = true };

            if (editMode)
            {
                // In edit mode the note's own build and text replace anything passed in BuildId.
                var rn = DB.Releases_GetReleaseNote(release.Release_Id, this.SequenceNumber);
                ddlBuild.SelectedValue = rn.Build_Id.ToString();
                txtNotes.Text = rn.Notes_Text;
            }
            else
            {
                // An absent BuildId is 0, so the value sought is "0"; otherwise the build given in
                // the URL is preselected.
                ddlBuild.SelectedValue = this.BuildId.ToString();
            }

            var btnSave = new PostBackButtonLink();
            btnSave.InnerText = "Save Note";
            btnSave.Click += (s, e) =>
            {
                // IsValid covers the Required notes box, so an empty note never reaches the
                // database.
                if (!IsValid)
                {
                    return;
                }

                // SequenceNumber is passed as it is, null when creating, and the "(none)" build's
                // empty value goes through AH.ParseInt.
                DB.Releases_CreateOrUpdateReleaseNote(
                    release.Release_Id,
                    txtNotes.Text,
                    AH.ParseInt(ddlBuild.SelectedValue),
                    this.SequenceNumber
                );
                this.CloseModalWindow(false);
            };

            base.MainContent.Add(
                new SlimFormField("Release:", new LiteralHtml(release.Release_Name, true)),
                new SlimFormField("Build:", ddlBuild),
                new SlimFormField("Notes:", txtNotes),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }

    [ModalPage]
    [CanonicalUrl("/releases/restore-release")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageReleases)]
    internal sealed class RestoreReleasePage : ReleasePage
    {
        public static string BuildUrl(int releaseId)
        {
            return HttpArgumentProvider.BuildUrl<RestoreReleasePage>(Arg("ReleaseId", releaseId));
        }
        protected override void CreateChildControls()
        {
            var release = this.ReleaseModel.Release;
            
            // Unlike the cancel page, a missing or non-cancelled release throws here instead of
            // showing an error box.
            if (release == null)
                throw new InvalidOperationException("No release to restore.");

            if (release.ReleaseStatus_Name != ReleaseStatus.Cancelled)
                throw new InvalidOperationException("Cannot restore a release that is not canceled.");

            this.Title = "Restore Release " + release.Release_Name;

            var info = new InfoBox(InfoBoxType.Information, new P("Restoring release " + release.Release_Name + " will restore the release to active status."));
            base.MainContent.Add(info);

            var btnRestore = new PostBackButtonLink
            {
                InnerText = "Restore Release " + release.Release_Name,
                ClickAsync = async () =>
                {
                    // The click handler is asynchronous and awaits the un-cancel call before
                    // closing the modal.
                    await new DB.Context(false).Releases_UnCancelReleaseAsync(release.Application_Id, release.Release_Number);
                    this.CloseModalWindow(closingAction: true);
                }
            };

            this.MainContent.Add(new ActionButtonContainer(btnRestore, new CloseModalButtonLink()));
        }
    }
}
