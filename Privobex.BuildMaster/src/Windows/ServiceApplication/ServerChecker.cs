using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Messaging;
using Privobex.Data;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Checks that the agent of each active server answers (its file system is reached) and records the
/// server's status, Ready or Error, with the version the agent reports; a failure goes to the server's
/// log, a change of status is sent to the web nodes, and a change to Error raises the Server Error event.
/// </summary>
public sealed class ServerChecker(Action<ServerStatusChangedMessage> statusChanged) : TaskRunner(TaskRunnerNames.ServerChecker, TimeSpan.FromMinutes(5))
{
    public override async Task RunAsync(CancellationToken cancellationToken)
    {
        foreach (var server in DB.Servers_GetServers(YNIndicator.No).Where(s => s.Active_Indicator == YNIndicator.Yes && !string.IsNullOrEmpty(s.Agent_Configuration)))
        {
            cancellationToken.ThrowIfCancellationRequested();
            this.BeginSubtask(server.Server_Id, "Checking " + server.Server_Name);
            try
            {
                var (error, version) = await CheckAsync(server).ConfigureAwait(false);
                var status = error == null ? Domains.ServerStatus.Ready : Domains.ServerStatus.Error;
                var previous = server.ServerStatus_Code;
                DB.Servers_UpdateServerStatus(server.Server_Id, status, version);
                if (error != null)
                    DB.LogMessages_AddMessage($"Server {server.Server_Name} could not be reached: {error.Message}", (int)MessageLevel.Error, "Server Checker", PrivobexLib.UTF8Encoding.GetBytes(error.ToString()), Server_Id: server.Server_Id);
                if (previous != status)
                    statusChanged(new ServerStatusChangedMessage(server.Server_Id, status, error));
                if (previous != status && error != null)
                    DB.Events_RaiseEvent(ServerErrorEvent.EventCode, null, server.Server_Id);
            }
            finally
            {
                this.EndSubtask(server.Server_Id);
            }
        }
    }

    /// <summary>No error and the version of the agent (where it reports one) when the server's agent answered; otherwise what went wrong.</summary>
    private static async Task<(Exception Error, string Version)> CheckAsync(Data.Tables.Servers server)
    {
        try
        {
            using var agent = BuildMasterAgent.Create(server);
            var fileOps = await agent.GetServiceAsync<IFileOperationsExecuter>().ConfigureAwait(false);
            await fileOps.GetBaseWorkingDirectoryAsync().ConfigureAwait(false);
            return (null, (await agent.TryGetServiceAsync<PrivobexAgentClientBase>().ConfigureAwait(false))?.MetaServerVersion?.ToString());
        }
        catch (Exception ex)
        {
            return (ex, null);
        }
    }
}
