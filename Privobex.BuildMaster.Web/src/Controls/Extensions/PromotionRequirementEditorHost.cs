/*
 * Edits one promotion requirement extension, either one stored in a pipeline stage's automatic
 * approvals or one stored through the workflow pages' stored procedures. Each Initialize overload
 * records where the requirement lives and then passes either a new extension type or the stored
 * configuration to the base host. SaveExtension later reads those recorded fields to choose which
 * stored procedure persists the serialized extension. The editor context is only built for the
 * pipeline overloads, so workflow requirements get the empty context.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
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
        /// <summary>
        /// Only the two pipeline overloads assign this, so it stays null for requirements edited by
        /// id or by sequence.
        /// </summary>
        private PromotionRequirementEditorContext context;
        /// <summary>
        /// Set by the overloads of the workflow pages: the step's environment and workflow (none for a
        /// requirement of the environment alone), and the requirement edited, by id or by sequence.
        /// </summary>
        private int? environmentId;
        private int? workflowId;
        private int? requirementId;
        private int? promotionRequirementSeq;
        /// <summary>
        /// Picks the sequence-keyed stored procedure on save, and is checked before byId.
        /// </summary>
        private bool bySequence;
        /// <summary>
        /// Picks the id-keyed stored procedure on save when bySequence is false.
        /// </summary>
        private bool byId;

        /// <summary>
        /// Gets the name of the promotion requirement.
        /// </summary>
        public string PromotionRequirementName
        {
            get
            {
                // Returns the DisplayName attribute of the extension type, or an empty string
                // before a type is known.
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

            // Loads the pipeline so the index can be checked and the approval fetched, and throws
            // ArgumentException when the id matches no pipeline.
            var pipeline = Pipeline.CreateFromId(pipelineId);
            if (pipeline == null)
                throw new ArgumentException(string.Format("Pipeline (ID={0}) not found.", pipelineId), "pipelineId");

            var stage = pipeline.Stages.TryGetStage(stageName);
            if (stage == null)
                throw new InvalidOperationException(string.Format("Stage {0} does not exist in {1} pipeline.", stageName, pipeline.Name));

            // An index equal to or past the count throws. For example, a stage with 2 approvals
            // accepts indexes 0 and 1 only.
            if (index >= stage.Gate.AutomaticApprovals.Count)
                throw new IndexOutOfRangeException(string.Format("Automatic approval gate index {0} not found in {1} pipeline stage {2}.", index, pipeline.Name, stageName));

            var approval = stage.Gate.AutomaticApprovals[index];
            // The approval is cast through object, so an approval that is not a
            // PromotionRequirementBase yields null and throws NotSupportedException instead of
            // being edited.
            this.InitializeExistingInstance(approval as object as PromotionRequirementBase ?? throw new NotSupportedException("A pipeline's automatic approvals are promotion requirements of the newer kind, which this host does not edit."));
        }

        /// <summary>
        /// Initializes the host to edit the requirement with the specified id (the workflow pages' requirements by id).
        /// </summary>
        public void Initialize(int requirementId)
        {
            // Fetches every requirement with null filters and searches the rows in memory for the
            // id, so a missing id throws ArgumentException.
            var requirement = StoredProcs.Promotions_GetRequirements(null, null).Execute().FirstOrDefault(r => r.Requirement_Id == requirementId)
                ?? throw new ArgumentException(string.Format("Promotion requirement (ID={0}) not found.", requirementId), nameof(requirementId));

            this.environmentId = requirement.Environment_Id;
            this.workflowId = requirement.Workflow_Id;
            this.requirementId = requirementId;
            this.byId = true;
            // Hands the stored configuration to the base host, which builds the extension being
            // edited from it.
            this.InitializeExisting(requirement.Requirement_Configuration);
        }
        /// <summary>
        /// Initializes the host to create a requirement of the specified type for the environment, in the workflow when one is given.
        /// </summary>
        public void Initialize(int environmentId, int? workflowId, Type promotionRequirementType)
        {
            // With an int? workflow argument, passing null selects a requirement for the
            // environment alone. A call with two plain ints binds to the sequence overload below
            // instead. For example, Initialize(5, 7, t) sets workflow 5 and environment 7 by
            // sequence.
            this.environmentId = environmentId;
            this.workflowId = workflowId;
            this.byId = true;
            this.InitializeNew(promotionRequirementType);
        }
        /// <summary>
        /// Initializes the host to create a requirement of the specified type last in the workflow step's requirements.
        /// </summary>
        public void Initialize(int workflowId, int environmentId, Type promotionRequirementType)
        {
            // promotionRequirementSeq stays null here, and the stored procedure receives that null
            // when the new requirement is saved.
            this.workflowId = workflowId;
            this.environmentId = environmentId;
            this.bySequence = true;
            this.InitializeNew(promotionRequirementType);
        }
        /// <summary>
        /// Initializes the host to edit the workflow step's requirement at the specified sequence.
        /// </summary>
        public void Initialize(int workflowId, int environmentId, int promotionRequirementSeq)
        {
            // Loads the single requirement at this step and sequence, and throws ArgumentException
            // when none is returned.
            var requirement = StoredProcs.PromotionRequirements_GetPromotionRequirement(workflowId, environmentId, promotionRequirementSeq).Execute()
                ?? throw new ArgumentException(string.Format("Promotion requirement {0} of the workflow step not found.", promotionRequirementSeq), nameof(promotionRequirementSeq));

            this.workflowId = workflowId;
            this.environmentId = environmentId;
            this.promotionRequirementSeq = promotionRequirementSeq;
            this.bySequence = true;
            this.InitializeExisting(requirement.PromotionRequirement_Configuration);
        }

        protected override void SaveExtension()
        {
            if (this.bySequence)
            {
                // Stores the requirement under the ExtensionProperties name, falling back to the
                // CLR type name, along with the extension's ToString text and its persisted XML.
                StoredProcs.PromotionRequirements_CreateOrUpdatePromotionRequirement(this.workflowId, this.environmentId, this.promotionRequirementSeq,
                    this.ExtensionType.GetCustomAttribute<ExtensionPropertiesAttribute>()?.Name ?? this.ExtensionType.Name, this.Extension.ToString(),
                    Util.Persistence.SerializeToPersistedObjectXml(this.Extension)).Execute();
            }
            else if (this.byId)
            {
                // The extension type is recorded as its full name plus its assembly's simple name.
                // The returned value replaces requirementId, so a later save passes it back
                // instead of the null a new requirement starts with.
                this.requirementId = StoredProcs.Promotions_CreateOrUpdateExtensionRequirement(this.environmentId, this.workflowId, this.Extension.ToString(),
                    this.ExtensionType.FullName + "," + this.ExtensionType.Assembly.GetName().Name, Util.Persistence.SerializeToPersistedObjectXml(this.Extension),
                    this.requirementId).Execute();
            }
            else
                throw new NotSupportedException("A pipeline's automatic approvals are promotion requirements of the newer kind; this host's requirement can't be stored in pipeline " + this.context.PipelineId + ".");
        }

        protected override ExtensionEditorContext CreateEditorContext()
        {
            // The cast keeps the null-coalescing typed to the base context. Workflow overloads
            // leave context null and therefore get ExtensionEditorContext.Empty.
            return (ExtensionEditorContext)this.context ?? ExtensionEditorContext.Empty;
        }
    }
}
