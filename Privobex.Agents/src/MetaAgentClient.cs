/*
 * Sends meta-agent commands that report the host environment and replace a server's agent and
 * extension assemblies. Both update methods build an UpdateAgentCommand from local files. One
 * gzip-compresses each named assembly file up front, and the other writes a hosted agent package
 * on demand through a delegate. That delegate reads from a static cache of built assembly streams
 * keyed by content digest and shared by every client. The first entry added starts a timer that
 * disposes and clears the whole cache after 30 minutes.
 */
using System.IO.Compression;
using Privobex.Agents.Commands;
using Privobex.Agents.Connections;
using Privobex.IO;

namespace Privobex.Agents;

/// <summary>
/// Initiates connections to meta agents.
/// </summary>
public sealed partial class MetaAgentClient : PrivobexAgentClientBase
{
    /// <summary>
    /// Non-null while a purge is pending; read and set only under the cache lock.
    /// </summary>
    private static Task? purgeCacheTask;
    public MetaAgentClient(AgentEndpoint endpoint)
        : base(AgentType.MetaAgent, endpoint, null, new PushConnectionFactory())
    {
    }
    /// <summary>
    /// Used by the pull server, which acts as its own connection factory and supplies the
    /// connection once the agent has dialed in.
    /// </summary>
    internal MetaAgentClient(AgentEndpoint endpoint, PrivobexPullAgentServer pullServer)
        : base(AgentType.MetaAgent, endpoint, null, pullServer)
    {
    }

    /// <summary>
    /// Gets information about the host environment.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task<MetaAgentEnvironmentInfo> GetEnvironmentInfoAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Servers older than 48.0.0 get the invalid/unknown result without a command being
            // sent.
            if (this.MetaServerVersion < new Version(48, 0, 0))
                return new(PrivobexAgentPlatform.Invalid, PrivobexAgentFramework.Unknown);

            return await this.ExecuteCommandAsync(new GetMetaAgentEnvironmentInfoCommand(), cancellationToken).ConfigureAwait(false);
        }
        catch (InvalidOperationException)
        {
            // ExecuteCommandAsync throws this when the client is not connected, so a disconnected
            // client also gets the invalid/unknown result.
            return new(PrivobexAgentPlatform.Invalid, PrivobexAgentFramework.Unknown);
        }
    }

    /// <summary>
    /// Replaces the server's agent assemblies with the files specified.
    /// </summary>
    /// <param name="agentType">Agent type; either Windows or Linux.</param>
    /// <param name="assemblyFileNames">A list of agent assemblies to upload.</param>
    /// <param name="updatedExtensionFileNames">A list of extension assemblies to upload.</param>
    /// <param name="deletedExtensionNames">A list of extension assemblies to delete.</param>
    /// <param name="instanceId">An optional instance ID for the agent.</param>
    public async Task UpdateAgentAsync(AgentType agentType, IEnumerable<string> assemblyFileNames, IEnumerable<string> updatedExtensionFileNames, IEnumerable<string> deletedExtensionNames, string? instanceId)
    {
        List<UpdateAgentCommand.UpdateFile> assemblies = [];

        foreach (var assemblyFileName in assemblyFileNames)
        {
            using var sourceFileStream = File.OpenRead(assemblyFileName);

            // The compressed copy is handed to the command and not disposed here; leaveOpen keeps
            // it open after closing the GZipStream, which flushes the gzip trailer.
            TemporaryStream targetStream = new();
            using (var gzipStream = new GZipStream(targetStream, CompressionMode.Compress, true))
            {
                await sourceFileStream.CopyToAsync(gzipStream).ConfigureAwait(false);
            }

            // Rewinds so the command reads the compressed data from its start.
            targetStream.Position = 0;

            assemblies.Add(new(Path.GetFileName(assemblyFileName), File.GetLastWriteTimeUtc(assemblyFileName), targetStream));
        }

        List<UpdateAgentCommand.UpdateFile> extensions = [];

        foreach (var extensionFileName in updatedExtensionFileNames)
        {
            extensions.Add(new(Path.GetFileName(extensionFileName), File.GetLastWriteTimeUtc(extensionFileName), File.OpenRead(extensionFileName)));
        }

        foreach (var extensionName in deletedExtensionNames)
        {
            // A null stream with the current time stands for a name from deletedExtensionNames;
            // extensions above are sent uncompressed.
            extensions.Add(new(extensionName, DateTime.UtcNow, null));
        }

        UpdateAgentCommand command = new()
        {
            AgentType = agentType,
            InstanceId = instanceId,
            Assemblies = [.. assemblies],
            Extensions = [.. extensions]
        };

        // Sent with CancellationToken.None, so the caller cannot cancel the upload.
        await this.ExecuteCommandAsync(command, CancellationToken.None).ConfigureAwait(false);
    }

    /// <summary>
    /// Replaces the server's agent assemblies with the provided agent and files specified.
    /// </summary>
    /// <param name="agentType">Agent type; either Windows or Linux.</param>
    /// <param name="hostedAgent">Hosted agent.</param>
    /// <param name="updatedExtensionFileNames">A list of extension assemblies to upload.</param>
    /// <param name="deletedExtensionNames">A list of extension assemblies to delete.</param>
    /// <param name="instanceId">An optional instance ID for the agent.</param>
    public async Task UpdateAgentAsync(AgentType agentType, AgentUpdatePackage hostedAgent, IEnumerable<string> updatedExtensionFileNames, IEnumerable<string> deletedExtensionNames, string? instanceId)
    {
        if (hostedAgent == null)
            throw new ArgumentNullException(nameof(hostedAgent));
        if (updatedExtensionFileNames == null)
            throw new ArgumentNullException(nameof(updatedExtensionFileNames));
        if (deletedExtensionNames == null)
            throw new ArgumentNullException(nameof(deletedExtensionNames));

        List<UpdateAgentCommand.UpdateFile> extensions = [];

        foreach (var extensionFileName in updatedExtensionFileNames)
        {
            extensions.Add(new(Path.GetFileName(extensionFileName), File.GetLastWriteTimeUtc(extensionFileName), File.OpenRead(extensionFileName)));
        }

        foreach (var extensionName in deletedExtensionNames)
        {
            extensions.Add(new(extensionName, DateTime.UtcNow, null));
        }

        var command = new UpdateAgentCommand
        {
            AgentType = agentType,
            InstanceId = instanceId,
            Extensions = [.. extensions],
            WriteAssemblies = stream =>
            {
                // Runs when the command writes its assembly data; the lock guards the shared
                // dictionary and each cached stream's position, since other clients may copy the
                // same stream.
                lock (cachedAgentAssemblies)
                {
                    if (!cachedAgentAssemblies.TryGetValue(hostedAgent.ContentDigest, out var assemblyData))
                    {
                        assemblyData = BuildAssemblyDataStream(hostedAgent);
                        cachedAgentAssemblies[hostedAgent.ContentDigest] = assemblyData;

                        // Only a cache miss with no purge pending schedules a purge, so one timer
                        // covers every entry added until it fires.
                        if (purgeCacheTask == null)
                            purgeCacheTask = PurgeCacheAsync();
                    }

                    assemblyData.CopyTo(stream);
                    // Rewinds after copying so the next writer of this digest starts at the
                    // beginning.
                    assemblyData.Position = 0;
                }
            }
        };

        await this.ExecuteCommandAsync(command, CancellationToken.None).ConfigureAwait(false);
    }

    private static async Task PurgeCacheAsync()
    {
        // Returns to the caller, which still holds the cache lock, before waiting. Example:
        // entries added at minute 0 and minute 25 of one cycle are both disposed at minute 30.
        await Task.Yield();
        await Task.Delay(TimeSpan.FromMinutes(30)).ConfigureAwait(false);

        lock (cachedAgentAssemblies)
        {
            foreach (var stream in cachedAgentAssemblies.Values)
                stream.Dispose();

            cachedAgentAssemblies.Clear();

            // Reset under the lock so the next cache miss starts a new 30-minute cycle.
            purgeCacheTask = null;
        }
    }

    /// <summary>
    /// Static, so a built package is reused by all clients for the same digest; it is also the lock
    /// object.
    /// </summary>
    private static readonly Dictionary<string, Stream> cachedAgentAssemblies = [];
}
