using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Tells the event listeners of the events raised since its last pass (Events_RaiseEvent records them): each
/// active listener of the event's code whose filters take it (its applications or application groups, its
/// pipeline stages) is handed the event, and what it logs is recorded in the error log under its id.
/// </summary>
public sealed class EventListenerDispatcher(TimeSpan throttle) : TaskRunner(TaskRunnerNames.EventListenerDispatcher, throttle)
{
    public override async Task RunAsync(CancellationToken cancellationToken)
    {
        var occurrences = DB.Events_DispatchEventOccurrences();
        if (occurrences.Count == 0)
            return;

        var listeners = DB.EventListeners_GetEventListeners();
        foreach (var occurrence in occurrences)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A detail is stored as text; one named as an id is the number the event classes read.
            var details = DB.Events_GetEventOccurrence(occurrence.EventOccurence_Id).EventOccurenceDetails
                .ToDictionary(d => d.Detail_Name, d => d.Detail_Name.EndsWith("_Id") && int.TryParse(d.Detail_Value, out var id) ? id : (object)d.Detail_Value);
            var stageName = details.TryGetValue("PipelineStage_Name", out var stage) ? (string)stage
                : details.TryGetValue("Execution_Id", out var executionId) ? DB.Executions_GetExecution((int)executionId)?.PipelineStage_Name
                : details.TryGetValue("Approval_Id", out var approvalId) ? DB.Promotions_GetApprovalsReceived(null, null, (int)approvalId).FirstOrDefault()?.PipelineStage_Name : null;
            var groupId = occurrence.Application_Id is int appId ? ApplicationCache.GetApplication(appId)?.ApplicationGroup_Id : null;

            foreach (var listener in listeners.EventListeners.Where(l => l.Active_Indicator == YNIndicator.Yes))
            {
                var id = listener.EventListener_Id;
                if (!listeners.EventListenerEvents.Any(e => e.EventListener_Id == id && e.Event_Code == occurrence.Event_Code))
                    continue;
                var applications = listeners.EventListenerApplications.Where(a => a.EventListener_Id == id).Select(a => (int?)a.Application_Id).ToList();
                var groups = listeners.EventListenerApplicationGroups.Where(g => g.EventListener_Id == id).Select(g => (int?)g.ApplicationGroup_Id).ToList();
                if ((applications.Count > 0 || groups.Count > 0) && !applications.Contains(occurrence.Application_Id) && !groups.Contains(groupId))
                    continue;
                var stages = listeners.EventListenerStages.Where(s => s.EventListener_Id == id).Select(s => s.PipelineStage_Name).ToList();
                if (stages.Count > 0 && !stages.Contains(stageName, StringComparer.OrdinalIgnoreCase))
                    continue;

                await TellAsync(listener, BuildMasterEventFactory.CreateEventWithDetails(occurrence.Event_Code, occurrence.Application_Id, details, occurrence.EventOccurence_Id)).ConfigureAwait(false);
            }
        }
    }

    private static async Task TellAsync(Data.Tables.EventListeners row, BuildMasterEvent e)
    {
        void log(MessageLevel level, string text, string details) => DB.LogMessages_AddMessage(text, (int)level, "Event Listener", details == null ? default : PrivobexLib.UTF8Encoding.GetBytes(details), e.ApplicationId, row.EventListener_Id);
        try
        {
            var listener = Persistence.DeserializeFromPersistedObjectXml<EventListenerBase>(row.EventListener_Configuration, true);
            listener.OwnerUsername = row.Owner_User_Name;
            listener.MessageLogged += (s, m) =>
            {
                if (m.Level >= MessageLevel.Warning)
                    log(m.Level, m.Message, m.Details);
            };
            await listener.EventOccurredAsync(e).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            log(MessageLevel.Error, $"Event listener {row.EventListener_Id} failed on event {e.EventCode}: {ex.Message}", ex.ToString());
        }
    }
}
