using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Messaging;
using Privobex.Data;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Checks that the agent of each active server answers (its file system is reached) and records the
/// server's status, Ready or Error; a change of status is sent to the web nodes.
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
                var error = await CheckAsync(server).ConfigureAwait(false);
                var status = error == null ? Domains.ServerStatus.Ready : Domains.ServerStatus.Error;
                var previous = server.ServerStatus_Code;
                DB.Servers_UpdateServerStatus(server.Server_Id, status);
                if (error != null)
                    Logger.Log(MessageLevel.Warning, $"Server {server.Server_Name} could not be reached: {error.Message}", "Server Checker");
                if (previous != status)
                    statusChanged(new ServerStatusChangedMessage(server.Server_Id, status, error));
            }
            finally
            {
                this.EndSubtask(server.Server_Id);
            }
        }
    }

    /// <summary>Null when the server's agent answered; otherwise what went wrong.</summary>
    private static async Task<Exception> CheckAsync(Data.Tables.Servers server)
    {
        try
        {
            using var agent = BuildMasterAgent.Create(server);
            var fileOps = await agent.GetServiceAsync<IFileOperationsExecuter>().ConfigureAwait(false);
            await fileOps.GetBaseWorkingDirectoryAsync().ConfigureAwait(false);
            return null;
        }
        catch (Exception ex)
        {
            return ex;
        }
    }
}
