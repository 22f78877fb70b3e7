using System;
using System.ComponentModel;
using System.Reflection;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Hosts an editor for an automatic approval.
    /// </summary>
    public sealed class PromotionRequirementEditorHost : ExtensionEditorHostBase<PromotionRequirementBase>
    {
        private PromotionRequirementEditorContext context;

        /// <summary>
        /// Gets the name of the promotion requirement.
        /// </summary>
        public string PromotionRequirementName
        {
            get
            {
                if (this.ExtensionType != null)
                    return this.ExtensionType.GetCustomAttribute<DisplayNameAttribute>().DisplayName;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the name of the extension component, suitable for display to users, e.g. "Provider", "Raft", or "Extension".
        /// </summary>
        protected override string FriendlyExtensionComponentName
        {
            get { return "Promotion Requirement"; }
        }

        /// <summary>
        /// Initializes the host to create a new instance of the specified promotion requirement type.
        /// </summary>
        /// <param name="pipelineId">ID of the master pipeline to modify.</param>
        /// <param name="stageName">Name of the pipeline stage to modify.</param>
        /// <param name="promotionRequirementType">Type of promotion requirement to create the editor for.</param>
        public void Initialize(int pipelineId, string stageName, Type promotionRequirementType)
        {
            this.context = new PromotionRequirementEditorContext(pipelineId, stageName);
            this.InitializeNew(promotionRequirementType);
        }
        /// <summary>
        /// Initializes the host to edit an existing instance of a promotion requirement.
        /// </summary>
        /// <param name="pipelineId">ID of the master pipeline to modify.</param>
        /// <param name="stageName">Name of the pipeline stage to modify.</param>
        /// <param name="index">Index of the requirement in the pipeline's list.</param>
        public void Initialize(int pipelineId, string stageName, int index)
        {
            this.context = new PromotionRequirementEditorContext(pipelineId, stageName, index);

            var pipeline = Pipeline.CreateFromId(pipelineId);
            if (pipeline == null)
                throw new ArgumentException(string.Format("Pipeline (ID={0}) not found.", pipelineId), "pipelineId");

            var stage = pipeline.Stages.TryGetStage(stageName);
            if (stage == null)
                throw new InvalidOperationException(string.Format("Stage {0} does not exist in {1} pipeline.", stageName, pipeline.Name));

            if (index >= stage.Gate.AutomaticApprovals.Count)
                throw new IndexOutOfRangeException(string.Format("Automatic approval gate index {0} not found in {1} pipeline stage {2}.", index, pipeline.Name, stageName));

            var approval = stage.Gate.AutomaticApprovals[index];
            this.InitializeExistingInstance(approval);
        }

        protected override void SaveExtension()
        {
            API.Pipelines.CreateOrUpdateAutomaticApproval(this.context.PipelineId, this.context.StageName, this.Extension, context.Index);
        }

        protected override ExtensionEditorContext CreateEditorContext()
        {
            return this.context;
        }
    }
}
