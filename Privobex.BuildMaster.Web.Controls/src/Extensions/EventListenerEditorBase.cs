/*
 * Serves as the base for event listener editors. It keeps the pipeline ID and stage name taken
 * from the editing context, and exposes a collection for extra option controls that defaults to
 * the editor's own Controls. PipelineId and StageName stay null until SetEditContext is called.
 */
using System.Web.UI;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Provides the base class for extension editors used with an event listener.
    /// </summary>
    /// <tags>extension-editor</tags>
    public abstract class EventListenerEditorBase : ExtensionEditorBase<EventListenerBase>
    {
        private ControlCollection additionalOptionControls;

        protected EventListenerEditorBase()
        {
            this.additionalOptionControls = this.Controls;
        }

        public int? PipelineId { get; private set; }
        public string StageName { get; private set; }

        /// <summary>
        /// The context must be an EventListenerEditorContext; any other context type makes this
        /// cast throw InvalidCastException.
        /// </summary>
        internal override void SetEditContext(ExtensionEditorContext context)
        {
            var eventContext = (EventListenerEditorContext)context;
            this.PipelineId = eventContext.PipelineId;
            this.StageName = eventContext.StageName;
        }

        public ControlCollection AdditionalOptionControls
        {
            get
            {
                return this.additionalOptionControls;
            }
            set
            {
                this.additionalOptionControls = value;
                if (this.additionalOptionControls == null)
                    throw new System.ArgumentNullException();
            }
        }
    }
}
