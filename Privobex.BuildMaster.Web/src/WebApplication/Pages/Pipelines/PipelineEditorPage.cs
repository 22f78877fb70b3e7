/*
 * Provides the shared base for pipeline editor pages, which keep edits in a per-pipeline JSON
 * working file under the web temp directory. The stored pipeline is loaded from its raft lazily.
 * The working pipeline is read from the temp file when one exists and otherwise falls back to that
 * stored copy. Both are cached per page instance, so every read and the save in one request share
 * the same Pipeline object. Derived forms change WorkingPipeline and then call
 * SaveWorkingPipelineAndClose to serialise it back.
 */
using System;
using System.IO;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.IO;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines;
using Privobex.Security;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Privobex.UPack.Packaging;
using RaftItemId = Privobex.BuildMaster.Rafts.RaftItemId;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.Documentation;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [AllowGlobalAccess]
    internal abstract class PipelineEditorPage : BuildMasterSimplePage, ISecuredByApplication, IApplicationHandler
    {
        /// <summary>
        /// The lazy fields put off the raft load, the working-file read and the privilege check
        /// until first use, and each one runs at most once per page instance.
        /// </summary>
        private Lazy<PipelineLoadResults> pipelineInfo;
        private Lazy<Pipeline> workingPipeline;
        private Lazy<bool> canManage;

        public PipelineEditorPage()
        {
            this.pipelineInfo = new Lazy<PipelineLoadResults>(() => Pipeline.LoadFromRaft(this.PipelineId));
            this.workingPipeline = new Lazy<Pipeline>(this.TryGetWorkingPipeline);
            this.canManage = new Lazy<bool>(() => this.User.CanPerformTask(BuildMasterSecuredTask.PipelineManage, applicationId: (int?)this.PipelineId.ApplicationId));
        }

        public bool CanManage => this.canManage.Value;

        [RaftItemIdQueryStringArgument(ItemType = RaftItemType.Pipeline)]
        public RaftItemId PipelineId { get; set; }
        /// <summary>
        /// The security interface takes its application from PipelineId, not from the settable
        /// ApplicationId property.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => (int?)this.PipelineId.ApplicationId;

        public ApplicationId ApplicationId { get; set; }

        protected Pipeline WorkingPipeline => this.workingPipeline.Value;
        protected PipelineLoadResults RaftPipelineInfo => this.pipelineInfo.Value;
        /// <summary>
        /// Compares the JSON serialisations, so pipelines whose JSON is equal count as unchanged;
        /// when both sides are null, both strings are null and the result is false.
        /// </summary>
        protected bool WorkingPipelineChanged => !string.Equals(this.WorkingPipeline?.ToJson(), this.RaftPipelineInfo.Pipeline?.ToJson());

        protected static ISimpleControl CreatePageBanner(ApplicationId applicationId, string pageTitle)
        {
            return new BuildMasterBanner(applicationId, pageTitle)
            {
                { "Pipelines", ListPipelinesPage.BuildUrl(applicationId, false) }
            };
        }

        /// <summary>
        /// Prefers the temp working file; when there is none, it returns the pipeline already held
        /// by RaftPipelineInfo, so the raft is not loaded a second time.
        /// </summary>
        protected Pipeline GetWorkingPipeline()
        {
            var workingFile = GetWorkingFilePath(this.PipelineId);
            if (!File.Exists(workingFile))
                return this.RaftPipelineInfo.Pipeline;

            return Pipeline.CreateFromJson(this.PipelineId, File.ReadAllText(workingFile));
        }
        /// <summary>
        /// Static variant for callers without a page instance: it checks the file first in the same
        /// way, but loads the raft directly and does not catch read or parse errors.
        /// </summary>
        protected static Pipeline GetWorkingPipeline(RaftItemId pipelineId)
        {
            var workingFile = GetWorkingFilePath(pipelineId);
            if (File.Exists(workingFile))
                return Pipeline.CreateFromJson(pipelineId, File.ReadAllText(workingFile));

            return Pipeline.LoadFromRaft(pipelineId).Pipeline;
        }
        /// <summary>
        /// Any exception from reading or parsing becomes null; the approval edit forms check for
        /// null and close their modal.
        /// </summary>
        protected Pipeline TryGetWorkingPipeline()
        {
            try
            {
                return this.GetWorkingPipeline();
            }
            catch
            {
                return null;
            }
        }
        protected void SaveWorkingPipelineAndClose()
        {
            if (this.WorkingPipeline == null)
                throw new InvalidOperationException("Pipeline not loaded");

            SaveWorkingPipeline(this.PipelineId, this.WorkingPipeline);

            this.CloseModalOptions = new CloseModalOptions { TriggerRefresh = false };
        }
        public static void SaveWorkingPipeline(RaftItemId pipelineId, Pipeline pipeline)
        {
            var workingFile = GetWorkingFilePath(pipelineId);

            // The PipelineEditor folder is created first because WriteAllText fails when the
            // folder is missing, and CreateDirectory has no effect when it already exists.
            Directory.CreateDirectory(Path.Combine(BuildMasterConfig.System.WebTempPath, "PipelineEditor"));
            File.WriteAllText(workingFile, pipeline.ToJson());
        }
        protected static string GetWorkingFilePath(RaftItemId pipelineId)
        {
            // Splitting on invalid file-name characters and joining with underscores replaces each
            // such character; on Windows, 'Build:Main' becomes 'Build_Main', and with raft 1 and
            // application 4 the file is named '1.4.Build_Main.json'.
            var name = string.Join("_", pipelineId.ItemName.Split(Path.GetInvalidFileNameChars()));
            return Path.Combine(BuildMasterConfig.System.WebTempPath, "PipelineEditor", $"{pipelineId.RaftId.Id}.{pipelineId.ApplicationId.Id}.{name}.json");
        }

        [AjaxMethod]
        protected static void DeleteWorkingFile(string id)
        {
            // The id arrives from the browser as a serialised RaftItemId; the privilege check
            // scoped to that id's application runs before the delete.
            var pipelineId = RaftItemId.Parse(id);
            UserContext.Current.ValidatePrivileges(new ScopedTask(BuildMasterSecuredTask.ManagePipelines, pipelineId.ApplicationId));
            FileEx.Delete(GetWorkingFilePath(pipelineId));
        }
    }
}
