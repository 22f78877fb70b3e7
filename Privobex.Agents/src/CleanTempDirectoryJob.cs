/*
 * Deletes old files and folders from the hosted agent's temp directory when run as a remote job.
 * Top-level files are deleted if they were last written at least PurgeAfterDays ago. Top-level
 * folders are deleted recursively if none of the files directly inside them is newer than that.
 * The day count is the only data sent with the job, and the job returns no result.
 */
using Privobex.Agents.Hosting;
using Privobex.Diagnostics;

namespace Privobex.Agents;

internal sealed class CleanTempDirectoryJob : RemoteJob
{
    public int PurgeAfterDays { get; set; }

    public override Task<object?> ExecuteAsync(CancellationToken cancellationToken)
    {
        var temp = HostedAgentProcess.TempPath;
        // A relative or missing temp path ends the job with a null result and nothing deleted.
        if (!Path.IsPathRooted(temp) || !Directory.Exists(temp))
        {
            this.LogDebug($"Temp path {temp} is invalid or does not exist.");
            return Task.FromResult<object?>(null);
        }

        var now = DateTime.UtcNow;
        // Example: with 7, a file last written 8 days ago gives 8 ≥ 7 and is deleted; with 0,
        // every file not dated in the future qualifies.
        var stalePeriod = TimeSpan.FromDays(this.PurgeAfterDays);

        this.LogInformation($"Finding items in {temp} older than {this.PurgeAfterDays} days...");

        var deletedFileCount = 0;
        var deletedDirCount = 0;

        var tempDir = new DirectoryInfo(temp);

        foreach (var file in tempDir.EnumerateFiles())
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                if ((now - file.LastWriteTimeUtc) >= stalePeriod)
                {
                    this.LogInformation($"Deleting {file.Name}...");
                    file.Delete();
                    deletedFileCount++;
                }
            }
            catch
            {
            }
        }

        foreach (var dir in tempDir.EnumerateDirectories())
        {
            // These two folders are always kept; the first name is matched ignoring case, the
            // second only with exact case.
            if (dir.Name.Equals(".gitrepos", StringComparison.OrdinalIgnoreCase) || dir.Name.Equals("GitWorkspaces"))
                continue;

            cancellationToken.ThrowIfCancellationRequested();

            // Only files directly inside the folder are checked, so an empty folder, or one whose
            // newer files sit only in subfolders, is deleted.
            if (!dir.EnumerateFiles("*").Any(f => (now - f.LastWriteTimeUtc) < stalePeriod))
            {
                try
                {
                    this.LogInformation($"Deleting {dir.Name}...");
                    dir.Delete(true);
                    deletedDirCount++;
                }
                catch
                {
                }
            }
        }

        this.LogInformation($"Deleted {deletedFileCount} files and {deletedDirCount} directories from {temp}.");

        return Task.FromResult<object?>(null);
    }

    /// <summary>
    /// Serialize and Deserialize must keep the same order; only the Int32 day count crosses the
    /// wire, and the response is empty.
    /// </summary>
    public override void Serialize(Stream stream) => stream.WriteInt32(this.PurgeAfterDays);
    public override void Deserialize(Stream stream) => this.PurgeAfterDays = stream.ReadInt32();
    public override object? DeserializeResponse(Stream stream) => null;
    public override void SerializeResponse(Stream stream, object? result)
    {
    }
}
