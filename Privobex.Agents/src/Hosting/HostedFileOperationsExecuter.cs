using Privobex.IO;

namespace Privobex.Agents.Hosting;

/// <summary>
/// The file system of the agent process, on which <see cref="RemoteFileOperationsExecuter"/> calls
/// run; its working directory is the agent's temp path.
/// </summary>
internal sealed class HostedFileOperationsExecuter : LocalLinuxFileOperationsExecuter
{
    public override string GetBaseWorkingDirectory() => HostedAgentProcess.TempPath ?? Path.GetTempPath();

    /// <summary>The listing with its mask sent as plain include and exclude masks.</summary>
    public Task<IList<SlimFileSystemInfo>> GetFileSystemInfosAsync(string path, string[] includes, string[] excludes)
    {
        return ((IFileOperationsExecuter)this).GetFileSystemInfosAsync(path, new MaskingContext(includes, excludes));
    }
}
