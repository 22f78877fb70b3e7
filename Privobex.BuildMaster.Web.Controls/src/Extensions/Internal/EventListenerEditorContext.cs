namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    /// <summary>
    /// Custom context for the <see cref="EventListenerEditor"/>.
    /// </summary>
    public sealed class EventListenerEditorContext : ExtensionEditorContext
    {
        /// <summary>
        /// Initializes a new instance of the EventListenerEditorContext class.
        /// </summary>
        /// <param name="pipelineId">The pipelineId value.</param>
        /// <param name="stageName">The stageName value.</param>
        public EventListenerEditorContext(int? pipelineId, string stageName)
        {
            // PipelineId may be null; StageName is stored as given and is not checked.
            this.PipelineId = pipelineId;
            this.StageName = stageName;
        }

        /// <summary>
        /// Gets the pipeline id value.
        /// </summary>
        public int? PipelineId { get; }

        /// <summary>
        /// Gets the stage name value.
        /// </summary>
        public string StageName { get; }
    }
}
