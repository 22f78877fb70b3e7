/*
 * Holds the pipeline and stage that a promotion requirement editor works on. The values are
 * checked once at construction and read-only afterwards, and the three-argument constructor adds
 * an index after the shared checks run.
 */
namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    public sealed class PromotionRequirementEditorContext : ExtensionEditorContext
    {
        public PromotionRequirementEditorContext(int pipelineId, string stageName)
        {
            if (pipelineId < 0)
                throw new System.ArgumentOutOfRangeException("pipelineId");
            // An empty name raises ArgumentNullException too, not only null.
            if (string.IsNullOrEmpty(stageName))
                throw new System.ArgumentNullException("stageName");

            this.PipelineId = pipelineId;
            this.StageName = stageName;
        }
        public PromotionRequirementEditorContext(int pipelineId, string stageName, int index)
            : this(pipelineId, stageName)
        {
            if (index < 0)
                throw new System.ArgumentOutOfRangeException("index");

            this.Index = index;
        }

        public int PipelineId { get; private set; }
        public string StageName { get; private set; }
        /// <summary>
        /// Null when built through the two-argument constructor, otherwise zero or more.
        /// </summary>
        public int? Index { get; private set; }
    }
}
