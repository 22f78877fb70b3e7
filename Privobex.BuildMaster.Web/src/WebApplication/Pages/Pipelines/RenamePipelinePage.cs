/*
 * Renames an existing pipeline in its raft and commits the change. The page closes if the pipeline
 * does not exist. If the working copy has unsaved changes, it shows only an error and a Cancel
 * button. Otherwise the new name goes through the same checks as on pipeline creation. The click
 * handler writes the working pipeline under the new name, which either renames the item in a
 * database-backed raft or writes a copy and deletes the old item in any other raft. It then
 * commits, discards the working file, clears the pipeline cache, broadcasts a
 * reapply-configuration message and redirects to the renamed pipeline's overview.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400)]
    [CanonicalUrl("/pipelines/rename")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditPipelines)]
    [PageTitle("Rename Pipeline")]
    internal sealed class RenamePipelinePage : PipelineEditorPage
    {
        /// <summary>
        /// The pipeline's own ApplicationId is passed to BuildUrlBase along with the pipeline id.
        /// </summary>
        public static string BuildUrl(RaftItemId pipelineId)
        {
            return BuildUrlBase<RenamePipelinePage>(pipelineId.ApplicationId, Arg("PipelineId", pipelineId));
        }

        protected override void CreateChildControls()
        {
            // With no stored pipeline there is nothing to rename, so the modal closes without
            // content.
            if (!RaftPipelineInfo.Exists)
            {
                this.CloseModalWindow();
                return;
            }

            // Renaming writes the working pipeline's JSON and deletes the working file. Blocking
            // here keeps unsaved edits from being committed or lost as part of the rename.
            if (this.WorkingPipelineChanged)
            {
                this.MainContent.Add(
                    InfoBox.Error(
                        new P("There are unsaved changes to the " + this.PipelineId.ItemName + " pipeline; you must commit or undo changes prior to renaming.")
                    ),
                    new ActionButtonContainer(
                        new CloseModalButtonLink()
                        {
                            InnerText = "Cancel"
                        }
                    )
                );
                return;
            }

            // The same rules as on creation: naming rules first, then a "global::" prefix for
            // global pipelines, and a rejection when a pipeline with that id already exists in
            // PipelineCache.
            var txtName = new SimpleInput
            {
                Required = true,
                ServerValidate = val => {
                    var nameValidationResult = CommonNameValidator.Pipeline(val);
                    if (!nameValidationResult.IsValid)
                        return nameValidationResult;

                    if (ApplicationId.IsGlobal)
                        val = "global::" + val;

                    var pipelineId = RaftItemId.TryParse(RaftItemType.Pipeline, this.ApplicationId, val);
                    if (pipelineId == null)
                        return new ValidationResults(false, "invalid pipeline name");

                    var existingPipeline = PipelineCache.GetPipeline(pipelineId);
                    if (existingPipeline.Exists)
                        return new ValidationResults(false, val + " already exists");

                    return true;
                }
            };


            // Both update options start checked, so by default releases and builds that reference
            // the old name are updated.
            var chkUpdateActiveReleases = new SimpleCheckBox
            {
                Text = "Update active releases and builds using this pipeline",
                Checked = true
            };
            var chkUpdateInactiveReleases = new SimpleCheckBox
            {
                Text = "Update inactive releases and builds using this pipeline",
                Checked = true
            };

            var btnRename = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = "Rename Pipeline",
                ClickAsync = async () =>
                {
                    // The new name is set on the working pipeline first, so the JSON written in
                    // either branch below carries it.
                    this.WorkingPipeline.Name = txtName.Value;
                    // Global pipelines are opened from their own raft id, and application
                    // pipelines from the application's raft. The using block disposes the raft
                    // after commit and redirect.
                    using (var raft = this.PipelineId.ApplicationId.IsGlobal ? await Factory.CreateRaftAsync(this.PipelineId.RaftId) : await Factory.CreateApplicationRaftAsync(this.PipelineId.ApplicationId))
                    {
                        // In a DatabaseRaftRepository2, the current content is saved under the old
                        // name first, and that item is then renamed in place.
                        if (raft is DatabaseRaftRepository2 dbraft)
                        {
                            await raft.WriteRaftItemAsync(RaftItemType.Pipeline, this.PipelineId.ItemName, this.WorkingPipeline.ToJson());
                            await dbraft.RenameRaftItemAsync(RaftItemType.Pipeline, this.PipelineId.ItemName, txtName.Value);
                            // The release and build update runs only when at least one box is
                            // checked, and each box is passed as its own YNIndicator. For example,
                            // active checked and inactive unchecked updates only active releases
                            // and builds.
                            if (chkUpdateActiveReleases.Checked || chkUpdateInactiveReleases.Checked)
                            {
                                await dbraft.DbContext.Pipelines_RenamePipelineAsync(
                                    this.PipelineId.ItemName,
                                    txtName.Value,
                                    (int?)this.PipelineId.ApplicationId,
                                    (YNIndicator)chkUpdateActiveReleases.Checked,
                                    (YNIndicator)chkUpdateInactiveReleases.Checked
                                );
                            }
                        }
                        else
                        {
                            // Other repositories are given no rename call. The content is written
                            // under the new name before the old item is deleted, so the pipeline
                            // exists under the new name before the old one is removed.
                            await raft.WriteRaftItemAsync(RaftItemType.Pipeline, txtName.Value, this.WorkingPipeline.ToJson());
                            await raft.DeleteRaftItemAsync(RaftItemType.Pipeline, this.PipelineId.ItemName);
                        }

                        // The changes from either branch are committed together under the current
                        // user.
                        await raft.CommitAsync(this.User.UserInfo);

                        // The working copy was keyed by the old id, which no longer names a
                        // pipeline, so it is discarded.
                        DeleteWorkingFile(this.PipelineId.ToString());
                        // Clearing the whole cache makes later lookups, including the name-taken
                        // check, see the new name.
                        PipelineCache.InvalidateAll();
                        ServiceUtil.Messenger.SendMessage(new Messaging.ReapplyConfigurationMessage());
                        // The new id is parsed with the same "global::" prefix the validator used,
                        // for example "Deploy" becomes "global::Deploy" for a global pipeline.
                        var newName = this.PipelineId.ApplicationId.IsGlobal ? "global::" + txtName.Value : txtName.Value;
                        this.CloseModalWindow(
                            PipelineOverviewPage.BuildUrl(
                                RaftItemId.Parse(RaftItemType.Pipeline, this.PipelineId.ApplicationId, newName),
                                ApplicationId
                            )
                        );
                    }
                }
            };

            // The warning and the current name from PipelineId.ItemName appear above the new-name
            // field and the two update options.
            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Renaming a pipeline may cause deployment failures or lost links between builds/releases and this original pipeline.")
                ),
                new SlimFormField("Current name", this.PipelineId.ItemName),
                new SlimFormField("Rename to", txtName),
                new SlimFormField(
                    "Options",
                    new Div(chkUpdateActiveReleases),
                    new Div(chkUpdateInactiveReleases)
                ),
                new ActionButtonContainer(
                    btnRename,
                    new CloseModalButtonLink()
                    {
                        InnerText = "Cancel"
                    }
                ));
        }
    }
}
