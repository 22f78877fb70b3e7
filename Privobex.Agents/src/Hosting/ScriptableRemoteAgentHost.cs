// using Privobex.Agents.Observers; (no type of that namespace is in this build)
using Privobex.Agents.UpgradeManagement;
using Privobex.IO;
using Privobex.Serialization;

namespace Privobex.Agents.Hosting;

/// <summary>
/// Prepares and starts an agent process on a remote host through injected file and process
/// executers. EnsureAgentBinariesAsync copies the package into a folder named by the digest and
/// syncs extensions, and GetHostProcessAsync starts or reuses the process. ConnectAsync throws
/// until the ".valid" marker exists, so binaries must be ensured first.
/// </summary>
public sealed class ScriptableRemoteAgentHost : IDisposable
{
    private readonly IFileOperationsExecuter fileOps;
    private readonly IRemoteProcessExecuter remoteProcessExecuter;
    private readonly string? agentFileName;
    private readonly string? agentDigest;
    private readonly string? agentTempPath;
    /// <summary>
    /// Cached process, reused until its exit code has a value.
    /// </summary>
    private RemoteHostedAgentProcess? hostProcess;
    private bool disposed;

    public ScriptableRemoteAgentHost(string? agentTempPath, string? agentFileName, string? agentDigest, IFileOperationsExecuter fileOps, IRemoteProcessExecuter remoteProcessExecuter)
    {
        this.fileOps = fileOps ?? throw new ArgumentNullException(nameof(fileOps));
        this.remoteProcessExecuter = remoteProcessExecuter ?? throw new ArgumentNullException(nameof(remoteProcessExecuter));
        this.agentTempPath = agentTempPath;
        this.agentFileName = agentFileName;
        this.agentDigest = agentDigest;
    }

    public async Task<RemoteHostedAgentProcess> GetHostProcessAsync()
    {
        if (this.disposed)
            throw new ObjectDisposedException(nameof(ScriptableRemoteAgentHost));

        // This is true only when both hostProcess and its Process exist and ExitCode is still
        // null. A missing or exited process falls through and a new one is started.
        if (this.hostProcess?.Process?.ExitCode.HasValue == false)
            return this.hostProcess;

        return this.hostProcess = await this.ConnectAsync().ConfigureAwait(false);
    }
    public Task EnsureAgentBinariesAsync(Func<AgentUpdatePackage> getPackage, IEnumerable<AgentExtensionInfo> extensions, Func<string, Stream> openExtension)
    {
        return this.EnsureAgentBinariesAsync(getPackage, extensions, openExtension, null);
    }
    /// <summary>
    /// updateStarted runs at most once, and only when binaries or extensions actually need copying.
    /// </summary>
    public async Task EnsureAgentBinariesAsync(Func<AgentUpdatePackage> getPackage, IEnumerable<AgentExtensionInfo> extensions, Func<string, Stream> openExtension, Func<Task>? updateStarted)
    {
        if (this.disposed)
            throw new ObjectDisposedException(nameof(ScriptableRemoteAgentHost));
        ArgumentNullException.ThrowIfNull(getPackage);
        ArgumentNullException.ThrowIfNull(extensions);
        ArgumentNullException.ThrowIfNull(openExtension);

        var agentTempPath = this.agentTempPath;
        // The temp path must be non-empty and rooted; otherwise nothing is written.
        if (string.IsNullOrEmpty(agentTempPath) || !PathEx.IsPathRooted(agentTempPath))
            throw new InvalidOperationException("Agent temp path is not configured.");

        bool updateNotified = false;

        // Segments are combined as temp path, HostedAgent, bin, digest, so each distinct digest
        // gets its own folder.
        var agentBinPath = FileOperationsExecuter.CombinePath(this.fileOps, agentTempPath, "HostedAgent", "bin", this.agentDigest!);
        var validFilePath = this.fileOps.CombinePath(agentBinPath, ".valid");
        // The marker is written only after every package file is copied, so an interrupted copy is
        // redone on the next call.
        if (!await this.fileOps.FileExistsAsync(validFilePath).ConfigureAwait(false))
        {
            if (updateStarted != null)
                await updateStarted().ConfigureAwait(false);
            updateNotified = true;

            // Records directories already created so each parent folder is created only once.
            var createdDirs = new HashSet<string> { agentBinPath };
            await this.fileOps.CreateDirectoryAsync(agentBinPath).ConfigureAwait(false);

            using (var package = getPackage())
            {
                foreach (var file in package.Files)
                {
                    var fullName = FileOperationsExecuter.CanonicalizePath(this.fileOps, this.fileOps.CombinePath(agentBinPath, file.Name));

                    var parentDir = PathEx.GetDirectoryName(fullName);
                    if (createdDirs.Add(parentDir))
                        await this.fileOps.CreateDirectoryAsync(parentDir).ConfigureAwait(false);

                    // FileMode.Create overwrites any partial file left by an earlier attempt.
                    using var remoteStream = await this.fileOps.OpenFileAsync(fullName, FileMode.Create, FileAccess.Write).ConfigureAwait(false);
                    using var srcStream = file.OpenRead();
                    await srcStream.CopyToAsync(remoteStream).ConfigureAwait(false);
                }

                await FileOperationsExecuter.WriteFileBytesAsync(this.fileOps, validFilePath, []).ConfigureAwait(false);
            }
        }

        var agentExtensionsPath = FileOperationsExecuter.CombinePath(this.fileOps, agentTempPath, "HostedAgent", "extensions");

        await this.fileOps.CreateDirectoryAsync(agentExtensionsPath).ConfigureAwait(false);
        // Each cached extension is described by its name (file name without ".upack"), size and
        // last write time, for comparison by Name with the requested list.
        var currentCachedExtensions = (await this.fileOps.GetFileSystemInfosAsync(agentExtensionsPath, new MaskingContext(["*.upack"], [])))
            .OfType<SlimFileInfo>()
            .Select(f => new AgentExtensionInfo(Path.GetFileNameWithoutExtension(f.Name), f.Size, f.LastWriteTimeUtc));

        var extensionDiff = AH.ComputeDiffs(extensions, currentCachedExtensions, e => e.Name);
        // Copies the entries listed as SourceOnly plus the Original of each Modified entry.
        foreach (var extension in extensionDiff.SourceOnly.Concat(extensionDiff.Modified.Select(e => e.Original)))
        {
            if (!updateNotified)
            {
                if (updateStarted != null)
                    await updateStarted().ConfigureAwait(false);
                updateNotified = true;
            }

            var fullName = this.fileOps.CombinePath(agentExtensionsPath, extension.Name + ".upack");

            using var srcStream = openExtension(extension.Name);
            using var remoteStream = await this.fileOps.OpenFileAsync(fullName, FileMode.Create, FileAccess.Write).ConfigureAwait(false);

            await srcStream.CopyToAsync(remoteStream).ConfigureAwait(false);
            // The timestamp is set to the source's ModifiedTime so the next listing reports the
            // same value.
            await this.fileOps.SetLastWriteTimeAsync(fullName, extension.ModifiedTime).ConfigureAwait(false);
        }

        // set this file to keep track of how long the current agent version has been in use
        var lastUsedFile = this.fileOps.CombinePath(agentBinPath, ".lastUsed");
        await FileOperationsExecuter.WriteFileBytesAsync(this.fileOps, lastUsedFile, []).ConfigureAwait(false);
    }
    public void Dispose()
    {
        // Repeated calls do nothing. After the first call both public methods throw
        // ObjectDisposedException.
        if (!this.disposed)
        {
            this.hostProcess?.Dispose();
            this.hostProcess = null;
            this.disposed = true;
        }
    }

    private async Task<RemoteHostedAgentProcess> ConnectAsync()
    {
        var agentTempPath = this.agentTempPath;
        if (string.IsNullOrEmpty(agentTempPath) || !PathEx.IsPathRooted(agentTempPath))
            throw new InvalidOperationException("Agent temp path is not configured.");

        var agentBinPath = FileOperationsExecuter.CombinePath(this.fileOps, agentTempPath, "HostedAgent", "bin", this.agentDigest!);
        var agentExePath = this.fileOps.CombinePath(agentBinPath, this.agentFileName!);
        // Starting is refused until EnsureAgentBinariesAsync has written the marker.
        if (!await this.fileOps.FileExistsAsync(this.fileOps.CombinePath(agentBinPath, ".valid")).ConfigureAwait(false))
            throw new InvalidOperationException("Agent update is required.");

        // Each argument is later wrapped in double quotes and joined with spaces, for example
        // "--messenger=CONSOLE" "--tempPath=<dir>".
        var args = new List<string>();

        // One directory serves as both the agent's temp path and the process working directory; it
        // is created before the process starts.
        var hostedTempPath = await this.fileOps.GetBaseWorkingDirectoryAsync().ConfigureAwait(false);

        args.Add("--messenger=CONSOLE");

        args.Add($"--extensionsPath={FileOperationsExecuter.CombinePath(this.fileOps, agentTempPath, "HostedAgent", "extensions")}");

        args.Add($"--tempPath={hostedTempPath}");
        args.Add($"--extensionCachePath={this.fileOps.CombinePath(agentTempPath, "extension-cache")}");

        await this.fileOps.CreateDirectoryAsync(hostedTempPath).ConfigureAwait(false);

        // ensure working directory is outside of the candidate binary directory, to avoid conflicts with replacing download files
        var startInfo = new RemoteProcessStartInfo
        {
            FileName = agentExePath,
            Arguments = string.Join(' ', args.Select(a => "\"" + a + "\"")),
            WorkingDirectory = hostedTempPath,
            RedirectStandardInput = true
        };

        // The process is created and wrapped but not awaited; GetHostProcessAsync caches this
        // wrapper.
        return new(this.remoteProcessExecuter.CreateProcess(startInfo));
    }
}
