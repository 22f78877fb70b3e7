/*
 * Queues an OtterScript execution whenever one of the subscribed events occurs. EventOccurredAsync
 * takes the script from PlanText, or builds an Invoke-Plan call from PlanName when the text is
 * blank. It records that script in the database against the event occurrence. Nothing runs inside
 * the listener itself, and it returns an already completed task.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Events;
using Privobex.Data;
using Privobex.Extensibility;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.EventListeners.General
{
    [DisplayName("Execute OtterScript Plan")]
    [Description("Executes an OtterScript plan when an event occurs.")]
    public sealed class OtterScriptEventListener : EventListenerBase
    {
        [Persistent]
        [DisplayName("Events")]
        [Privobex.Web.CustomEditor(typeof(EventListPropertyEditor))]
        public string[] EventCodes { get; set; }

        /// <summary>
        /// Hidden from the editor; used only as a fallback when PlanText is blank.
        /// </summary>
        [Persistent]
        [Browsable(false)]
        public string PlanName { get; set; }

        [Persistent]
        [DisableVariableExpansion]
        [DisplayName("OtterScript")]
        [FieldEditMode(FieldEditMode.Multiline)]
        public string PlanText { get; set; }

        public override Task EventOccurredAsync(BuildMasterEvent eventDetails)
        {
            // Events without an occurrence ID are ignored, since the execution record is keyed to
            // that ID.
            if (eventDetails.EventOccurrenceId != null)
            {
                var planText = this.PlanText;
                // Example: blank PlanText with PlanName "Deploy" yields "Invoke-Plan Deploy;". If
                // both are blank, null is passed instead of script bytes.
                if (string.IsNullOrWhiteSpace(planText) && !string.IsNullOrWhiteSpace(this.PlanName))
                    planText = "Invoke-Plan " + this.PlanName + ";";

                DB.Executions_CreateEventListenerExecution(
                    (VarBinaryInput)(!string.IsNullOrWhiteSpace(planText) ? PrivobexLib.UTF8Encoding.GetBytes(planText) : null),
                    eventDetails.EventOccurrenceId,
                    null,
                    null
                );
            }

            return Task.CompletedTask;
        }

        public override IEnumerable<string> GetEventTypes() => this.EventCodes?.AsEnumerable() ?? Enumerable.Empty<string>();
    }
}
