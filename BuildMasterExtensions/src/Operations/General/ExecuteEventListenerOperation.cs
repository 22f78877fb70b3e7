/*
 * Runs a persisted event listener from inside an execution. ExecuteAsync rebuilds the listener
 * from the XML property, relays its log messages and requires a BuildMaster context. It then
 * raises the execution-complete event. When the execution status is Error it also raises the
 * execution-failed event. Each event is delivered only if the listener lists that event code among
 * its event types. GetDescription deserializes the same XML so the listener can describe itself. A
 * missing property or any deserialization exception becomes an "ERR:" description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Operations.General;

/// <summary>
/// Executes an operation.
/// </summary>
[Undisclosed]
[ScriptAlias("Execute-BuildMasterEventListener")]
[ScriptNamespace("BuildMaster")]
[DisplayName("Execute Event Listener")]
[Description("An internal shim to execute operations.")]
public sealed class ExecuteEventListenerOperation : ExecuteOperation
{
    [ScriptAlias("PersistedConfigurationXml")]
    public string PersistedConfigurationXml { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        // Deserialization runs before the context check, so malformed XML throws even in a context
        // that would be rejected below.
        var eventListener = Persistence
            .DeserializeFromPersistedObjectXml<EventListenerBase>(this.PersistedConfigurationXml, true);
        
        eventListener.MessageLogged += (sender, e) => this.Log(e);
        
        this.LogDebug(eventListener.GetType().Name + " deserialized.");
        
        // The pattern binds bmContext, which the local function uses for the application and
        // execution ids.
        if (context is not IBuildMasterContext bmContext)
        {
            this.LogError("This operation requires a IBuildMasterContext.");
            return;
        }

        // Codes that the listener does not handle return without building an event.
        async Task TriggerEvent(string eventCode)
        {
            if (!eventListener.GetEventTypes().Contains(eventCode))
                return;

            // The execution id goes into the event details under the key "Execution_Id".
            var @event = BuildMasterEventFactory.CreateEventWithDetails(
                eventCode, 
                bmContext.ApplicationId,
                new Dictionary<string, object> { ["Execution_Id"] = bmContext.ExecutionId }
            );

            this.LogDebug("Triggering " + eventCode);
            await eventListener.EventOccurredAsync(@event);
        }

        // The complete event is raised first whatever the outcome. A listener that handles both
        // codes therefore gets two calls when the execution errors.
        await TriggerEvent(ExecutionCompleteEvent.EventCode);
        if (context.ExecutionStatus == ExecutionStatus.Error)
        {
            await TriggerEvent(ExecutionFailedEvent.EventCode);
        }
    }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        // A missing value yields an error description rather than an exception.
        if (config[nameof(PersistedConfigurationXml)] == null)
            return new ExtendedRichDescription(
                new RichDescription("ERR: Missing PersistedConfigurationXml")
            );

        try
        {
            var eventListener = Persistence
                .DeserializeFromPersistedObjectXml<EventListenerBase>(config[nameof(PersistedConfigurationXml)].ToString(), true);

            return new ExtendedRichDescription(eventListener.GetCustomDescription());
        }
        catch (Exception ex)
        {
            // Any failure is shown in full via ex.ToString(), including its stack trace, in place
            // of the listener's description.
            return new ExtendedRichDescription(
                new RichDescription("ERR: " + ex.ToString())
            );
        }
    }
}
