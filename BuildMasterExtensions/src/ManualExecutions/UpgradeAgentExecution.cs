/*
 * Upgrades the agent on a set of servers from a zip package downloaded from SourceUrl. The package
 * is downloaded once, size-capped, and extracted into a fresh temporary folder. Its executable and
 * library must carry the same public key as the running agent assembly. The folder is then sent to
 * every server concurrently. Each server upgrade connects to the server's TCP agent, pushes the
 * files, then reconnects repeatedly until the restarted agent answers and records its version. The
 * temporary folder is deleted only after all upgrades finish, whether they succeed or not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Serialization;
using Privobex.IO;
using Privobex.Serialization;
using Tables = Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Extensibility.ManualExecutions;

public sealed class UpgradeAgentExecution : GeneralExecution
{
    [Persistent]
    public int[] ServerIds { get; set; }
    [Persistent]
    public string SourceUrl { get; set; }

    /// <summary>
    /// 1024 × 1024 × 2 = 2,097,152 bytes. The same value sizes the temporary stream and is the
    /// limit enforced by CollectHttpReceive.
    /// </summary>
    private const long MaxDownloadSize = 1024L * 1024 * 2; // 2 MiB

    public override async Task ExecuteAsync(IGeneralExecutionContext context)
    {
        if (this.ServerIds == null || this.ServerIds.Length < 1)
        {
            context.Log.LogWarning("No servers are specified to upgrade.");
            return;
        }

        var downloadedAgentPath = await this.DownloadAgentAsync(context);
        // A null or empty path means the download or verification failed and has already been
        // logged.
        if (string.IsNullOrEmpty(downloadedAgentPath))
            return;

        try
        {
            var tasks = new List<Task>();

            foreach (var serverId in this.ServerIds)
            {
                tasks.Add(this.UpgradeAgentAsync(context, serverId, downloadedAgentPath));
            }

            // WhenAll waits for every server. If any upgrade throws, the exception surfaces only
            // after all tasks end, so the finally block never deletes files that are still being
            // sent.
            await Task.WhenAll(tasks);
        }
        finally
        {
            try
            {
                context.Log.LogDebug("Cleaning up temporary files in " + downloadedAgentPath + "...");
                // Cleanup errors are swallowed so they cannot hide the outcome of the upgrades.
                Directory.Delete(downloadedAgentPath, true);
            }
            catch
            {
            }
        }
    }

    private async Task UpgradeAgentAsync(IGeneralExecutionContext context, int serverId, string downloadedAgentPath)
    {
        var server = (await DB.Servers_GetServerAsync(serverId)).Servers.FirstOrDefault();
        if (server == null)
        {
            context.Log.LogError($"Invalid server (ID={serverId})");
            return;
        }

        // The `as` cast yields null for any agent type other than TcpAgent, and such servers are
        // rejected.
        var serverAgent = Persistence.DeserializeFromPersistedObjectXml<BuildMasterAgent>(server.Agent_Configuration, true) as TcpAgent;
        if (serverAgent == null)
        {
            context.Log.LogError($"Server \"{server.Server_Name}\" does not use the PrivobexAgent.");
            return;
        }

        using var log = context.Log.CreateChildScope("Upgrade " + server.Server_Name);
        var endpoint = serverAgent.GetEndpoint();
        log.LogDebug("Agent endpoint is " + endpoint?.ToString());
        var agent = new MetaAgentClient(endpoint);
        try
        {
            log.LogInformation("Connecting to agent...");
            try
            {
                await agent.ConnectAsync();
            }
            catch (Exception ex)
            {
                log.LogError("Unable to connect to agent: " + ex.Message);
                return;
            }

            log.LogInformation("Connection established; sending updated agent...");
            // Every file in the temporary folder is sent, which here means the two extracted and
            // verified files.
            await agent.UpdateAgentAsync(
                AgentType.Standard,
                Directory.GetFiles(downloadedAgentPath),
                Enumerable.Empty<string>(),
                Enumerable.Empty<string>(),
                null
            );
        }
        finally
        {
            // This first client is disposed before polling; each retry below opens a new client
            // against the same endpoint.
            agent?.Dispose();
        }

        log.LogInformation("Agent update sent; waiting for upgrade to complete...");

        // Each try waits 5 seconds before connecting. With at most 5 tries, the code gives up
        // after about 25 seconds of delays plus connect time.
        int tries = 0;
        while (true)
        {
            tries++;
            // Cancelling the execution makes this delay throw, which ends the upgrade; the catch
            // below does not cover the delay.
            await Task.Delay(5000, context.CancellationToken);

            agent = new MetaAgentClient(endpoint);
            try
            {
                try
                {
                    log.LogDebug("Trying to establish connection to agent...");
                    await agent.ConnectAsync();
                    log.LogDebug("Agent connection established.");
                    // The server is marked Ready only after a successful reconnect, with the
                    // version reported by the new agent. A failed status update lands in the catch
                    // and counts as a failed try.
                    await DB.Servers_UpdateServerStatusAsync(serverId, Domains.ServerStatus.Ready, Agent_Version: agent.MetaServerVersion?.ToString());
                    break;
                }
                catch
                {
                    if (tries >= 5)
                    {
                        context.Log.LogError("Agent is not responding.");
                        return;
                    }

                    context.Log.LogDebug("Agent still unreachable. Trying again in 5 seconds...");
                }
            }
            finally
            {
                agent?.Dispose();
            }
        }

        log.LogInformation("Agent upgrade complete.");
    }
    private async Task<string> DownloadAgentAsync(IGeneralExecutionContext context)
    {
        using var log = context.Log.CreateChildScope("Download Agent Update");
        try
        {
            log.LogInformation("Downloading updated agent from " + this.SourceUrl + "...");

            var request = WebRequest.CreateHttp(this.SourceUrl);
            request.UseDefaultCredentials = true;
#pragma warning disable SYSLIB0014 // Type or member is obsolete
            request.AllowReadStreamBuffering = false; // CollectHttpReceive() monitors progress
#pragma warning restore SYSLIB0014 // Type or member is obsolete

            using (var tempStream = TemporaryStream.Create(MaxDownloadSize))
            {
                using (var response = await request.GetResponseAsync())
                using (var responseStream = response.GetResponseStream())
                {
                    log.LogDebug("Connection established; transferring data...");
                    // The callback receives a byte count during the copy. Once that count passes
                    // MaxDownloadSize, CollectHttpReceive throws, which aborts the download and is
                    // logged as an ExecutionFailureException.
                    await responseStream.CopyToAsync(tempStream, 81920, context.CancellationToken, CollectHttpReceive);

                    // The stream is rewound so that ZipArchive reads the package from its first
                    // byte.
                    tempStream.Position = 0;
                }

                log.LogInformation("Download complete; extracting files...");
                using var zip = new ZipArchive(tempStream, ZipArchiveMode.Read);
                // A new GUID in "n" format (32 hex digits, no hyphens) gives each run its own
                // folder under the temp path, so concurrent runs do not collide.
                var tempPath = Path.Combine(Path.GetTempPath(), "PrivobexAgent", Guid.NewGuid().ToString("n"));
                try
                {
                    log.LogDebug("Creating temporary directory: " + tempPath);
                    Directory.CreateDirectory(tempPath);

                    var agentExe = new { name = "PrivobexAgentService.exe" };
                    var agentDll = new { name = "Privobex.Agents.dll" };

                    // This local function is static and takes read-only references. A missing
                    // entry throws ExecutionFailureException, which the outer catch reports and
                    // turns into a null result.
                    static void extract(string name, ref readonly ScopedExecutionLog log, ref readonly ZipArchive zip, ref readonly string tempPath)
                    {
                        log.LogDebug("Extracting " + name + "...");
                        var entry = zip.GetEntry(name) ?? throw new ExecutionFailureException("The specified URL does not refer to a valid agent download (missing " + name + ").");
                        entry.ExtractToFile(Path.Combine(tempPath, entry.Name));
                    }

                    extract(agentExe.name, in log, in zip, in tempPath);
                    extract(agentDll.name, in log, in zip, in tempPath);

                    log.LogInformation("Verifying agent public key...");
                    // The reference key comes from the assembly that defines AgentEndpoint. A
                    // downloaded executable with no key is rejected before the comparison.
                    var executingPublicKey = typeof(AgentEndpoint).Assembly.GetName().GetPublicKey();
                    var downloadedPublicKey = AssemblyName.GetAssemblyName(Path.Combine(tempPath, agentExe.name)).GetPublicKey();
                    if (downloadedPublicKey == null || !AH.Equals(executingPublicKey, downloadedPublicKey))
                        throw new ExecutionFailureException("The agent executable in the downloaded file has an invalid public key.");

                    // The agent library is held to the same public key check as the executable.
                    var downloadedDllPublicKey = AssemblyName.GetAssemblyName(Path.Combine(tempPath, agentDll.name)).GetPublicKey();
                    if (downloadedDllPublicKey == null || !AH.Equals(executingPublicKey, downloadedDllPublicKey))
                        throw new ExecutionFailureException("The agent library in the downloaded file has an invalid public key.");

                    log.LogInformation("Download and verification complete.");
                    return tempPath;
                }
                catch
                {
                    try
                    {
                        Directory.Delete(tempPath, true);
                    }
                    catch
                    {
                    }

                    throw;
                }
            }
        }
        catch (ExecutionFailureException ex)
        {
            log.LogError(ex.Message);
            return null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            log.LogError(ex.ToString());
            return null;
        }
    }
    /// <summary>
    /// A static method so it can be passed as the progress callback; exceeding the cap throws.
    /// </summary>
    internal static void CollectHttpReceive(long bytesReceived)
    {
        if (bytesReceived > UpgradeAgentExecution.MaxDownloadSize)
            throw new ExecutionFailureException("The specified URL does not refer to a valid agent download (maximum length exceeded).");
    }
}
