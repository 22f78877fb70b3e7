/*
 * Carries out file-system operations by running PowerShell cmdlets and scripts through the agent
 * client, then turning the PSObjects they return into .NET results. Most methods check their
 * arguments and then make one invocation. Copy, move and info lookups first run an existence
 * check, so they take two invocations. A directory listing comes back as one base64 string holding
 * a deflate-compressed stream of binary records, which is decoded and filtered by the mask here.
 * Opening a file keeps a PowerShell session alive and hands it to the returned stream.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Management.Automation;
using System.Runtime.CompilerServices;
using System.Text;
using Privobex.IO;

namespace Privobex.Agents.PowerShell;

internal sealed class PowerShellFileOperationsExecuter(PowerShellAgentClient agent) : IFileOperationsExecuter
{
    private readonly PowerShellAgentClient agent = agent;

    /// <summary>
    /// Fixed to a backslash whatever the local OS, so CombinePath always builds backslash-separated
    /// paths.
    /// </summary>
    public char DirectorySeparator => '\\';
    /// <summary>
    /// Taken from the local process, not queried from the agent.
    /// </summary>
    public string NewLine => Environment.NewLine;

    public string CombinePath(string path1, string path2) => PathEx.Combine(this.DirectorySeparator, path1, path2);
    /// <summary>
    /// Uses the local Path.Combine, whose separator follows the local OS rather than
    /// DirectorySeparator.
    /// </summary>
    public Task<string> GetBaseWorkingDirectoryAsync() => Task.FromResult(Path.Combine(this.agent.TempPath, "Temp"));
    public Task CreateDirectoryAsync(string path)
    {
        // Null and empty are both reported as ArgumentNullException, as in the other single-path
        // methods here.
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        // Force makes New-Item succeed when the directory already exists, instead of failing.
        return this.agent.ExecuteCmdLetAsync("New-Item", Arg("Path", path), Arg("ItemType", "Directory"), Arg("Force", true));
    }
    public async Task<bool> DirectoryExistsAsync(string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        var results = await this.agent.ExecuteCmdLetAsync("Test-Path", Arg("Path", path), Arg("PathType", "Container")).ConfigureAwait(false);

        // Anything but exactly one output boxing true counts as absent, including empty output;
        // PathType Container makes a file at this path report false.
        return results.Count == 1 && results[0].BaseObject is true;
    }
    public async Task<bool> FileExistsAsync(string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        // PathType Leaf makes a directory at this path report false, so this only confirms files.
        var results = await this.agent.ExecuteCmdLetAsync("Test-Path", Arg("Path", path), Arg("PathType", "Leaf")).ConfigureAwait(false);

        return results.Count == 1 && results[0].BaseObject is true;
    }
    public async Task ClearDirectoryAsync(string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        await this.agent.ExecuteScriptAsync(Scripts.ClearDirectory, Arg("fullPath", path)).ConfigureAwait(false);
    }
    public async Task CopyFileAsync(string sourcePath, string targetPath, bool overwrite)
    {
        if (string.IsNullOrEmpty(sourcePath))
            throw new ArgumentNullException(nameof(sourcePath));
        if (string.IsNullOrEmpty(targetPath))
            throw new ArgumentNullException(nameof(targetPath));

        // Checking first gives callers a FileNotFoundException rather than a script error, at the
        // cost of an extra invocation.
        if (!await this.FileExistsAsync(sourcePath).ConfigureAwait(false))
            throw new FileNotFoundException();

        await this.agent.ExecuteScriptAsync(Scripts.CopyFile, Arg("srcPath", sourcePath), Arg("destPath", targetPath), Arg("overwrite", overwrite)).ConfigureAwait(false);
    }
    public async Task CreateZipFileAsync(string sourcePath, string targetFileName)
    {
        if (string.IsNullOrEmpty(sourcePath))
            throw new ArgumentNullException(nameof(sourcePath));
        if (string.IsNullOrEmpty(targetFileName))
            throw new ArgumentNullException(nameof(targetFileName));

        await this.agent.ExecuteScriptAsync(Scripts.CreateZip, Arg("sourceDir", sourcePath), Arg("fileName", targetFileName)).ConfigureAwait(false);
    }
    public async Task DeleteDirectoriesAsync(string[] directoryNames)
    {
        ArgumentNullException.ThrowIfNull(directoryNames);

        // An empty array returns without invoking PowerShell at all.
        if (directoryNames.Length == 0)
            return;

        // Files and directories share the same DeleteItems script, and the whole array goes in a
        // single invocation.
        await this.agent.ExecuteScriptAsync(Scripts.DeleteItems, Arg("paths", directoryNames)).ConfigureAwait(false);
    }
    public async Task DeleteFilesAsync(string[] fileNames)
    {
        ArgumentNullException.ThrowIfNull(fileNames);

        if (fileNames.Length == 0)
            return;

        await this.agent.ExecuteScriptAsync(Scripts.DeleteItems, Arg("paths", fileNames)).ConfigureAwait(false);
    }
    public async Task ExtractZipFileAsync(string sourceFileName, string targetPath, bool overwrite)
    {
        if (string.IsNullOrEmpty(sourceFileName))
            throw new ArgumentNullException(nameof(sourceFileName));
        if (string.IsNullOrEmpty(targetPath))
            throw new ArgumentNullException(nameof(targetPath));

        // This overload never allows replacing read-only files, because overwriteReadOnly is fixed
        // to false.
        await this.agent.ExecuteScriptAsync(Scripts.ExtractZip, 
            Arg("sourceFileName", sourceFileName),
            Arg("targetPath", targetPath),
            Arg("overwrite", overwrite),
            Arg("overwriteReadOnly", false)).ConfigureAwait(false);
    }
    public async Task ExtractZipFileAsync(string sourceFileName, string targetPath, FileCreationOptions options)
    {
        if (string.IsNullOrEmpty(sourceFileName))
            throw new ArgumentNullException(nameof(sourceFileName));
        if (string.IsNullOrEmpty(targetPath))
            throw new ArgumentNullException(nameof(targetPath));

        // Each flag is tested separately, so Overwrite | OverwriteReadOnly sets both script
        // switches to true, and an options value with neither flag sets both false.
        await this.agent.ExecuteScriptAsync(Scripts.ExtractZip,
            Arg("sourceFileName", sourceFileName),
            Arg("targetPath", targetPath), 
            Arg("overwrite", (options & FileCreationOptions.Overwrite) != 0),
            Arg("overwriteReadOnly", (options & FileCreationOptions.OverwriteReadOnly) != 0)).ConfigureAwait(false);
    }
    public async Task FileCopyBatchAsync(string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory)
    {
        ArgumentException.ThrowIfNullOrEmpty(sourceDirName);
        ArgumentNullException.ThrowIfNull(sourceFileNames);
        ArgumentException.ThrowIfNullOrEmpty(destDirName);
        ArgumentNullException.ThrowIfNull(destFileNames);

        // Both name arrays are passed whole in one invocation, so each source name must have a
        // matching destination name.
        if (sourceFileNames.Length != destFileNames.Length)
            throw new ArgumentException("Source and destination file name arrays must be the same length.");

        await this.agent.ExecuteScriptAsync(Scripts.FileCopyBatch,
            Arg("sourceDirName", sourceDirName),
            Arg("sourceFileNames", sourceFileNames),
            Arg("destDirName", destDirName),
            Arg("destFileNames", destFileNames),
            Arg("overwrite", overwrite),
            Arg("createDirectory", createDirectory)).ConfigureAwait(false);
    }
    public async Task<FileAttributes> GetAttributesAsync(string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        // Only the first output is used; no output at all is treated as a missing item.
        var info = (await this.agent.ExecuteCmdLetAsync("Get-ItemProperty", Arg("Path", path), Arg("Name", "Attributes")).ConfigureAwait(false))
            .FirstOrDefault() ?? throw new FileNotFoundException();

        // The attribute list arrives as comma-separated enum names. For example, "ReadOnly,
        // Archive" is split, trimmed, parsed and OR-ed into ReadOnly | Archive (value 33). A name
        // the enum does not know makes Enum.Parse throw.
        return ((string)info.Properties["Attributes"].Value)
            .Split(',')
            .Select(a => (FileAttributes)Enum.Parse(typeof(FileAttributes), a.Trim()))
            .Aggregate((a1, a2) => a1 | a2);
    }
    public async Task<SlimDirectoryInfo?> GetDirectoryInfoAsync(string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        if (!await this.DirectoryExistsAsync(path).ConfigureAwait(false))
            return null;

        // Built locally: the last-write time is the current UTC time and the attributes are just
        // Directory, not values read from the item.
        return new SlimDirectoryInfo(path, DateTime.UtcNow, FileAttributes.Directory);
    }
    public async Task<SlimFileInfo?> GetFileInfoAsync(string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        if (!await this.FileExistsAsync(path).ConfigureAwait(false))
            return null;

        // The leaf check above makes Get-ChildItem return that single file. Any count other than
        // one yields null instead of throwing.
        var items = await this.agent.ExecuteCmdLetAsync("Get-ChildItem", Arg("Path", path)).ConfigureAwait(false);
        if (items.Count != 1)
            return null;

        // Members of the PSObject are resolved at runtime through dynamic binding, so a missing
        // property fails only when it is read.
        dynamic f = items[0];

        string fullName = f.FullName;
        long fileSize = f.Length;
        DateTime lastWriteTime = f.LastWriteTimeUtc;
        // Parsed the same way as in GetAttributesAsync: split on commas, trim, parse, then OR
        // together.
        var fileAttributes = ((string)f.Attributes)
            .Split(',')
            .Select(a => (FileAttributes)Enum.Parse(typeof(FileAttributes), a.Trim()))
            .Aggregate((a1, a2) => a1 | a2);

        return new SlimFileInfo(fullName, lastWriteTime, fileSize, fileAttributes);
    }

    public async Task<IList<SlimFileSystemInfo>> GetFileSystemInfosAsync(string path, MaskingContext mask)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        ArgumentNullException.ThrowIfNull(mask);

        var results = await this.agent.ExecuteScriptAsync(
            Scripts.GetFileSystemInfos,
            Arg("rootPath", path),
            Arg("recurse", mask.Recurse)
        ).ConfigureAwait(false);

        // The script must emit exactly one string carrying the whole encoded listing.
        if (results.Count != 1)
            throw new InvalidOperationException("Expected 1 output for GetFileSystemInfos.");

        // The number of characters to cut so the mask sees paths relative to the root. For
        // "C:\data" (7 characters), skip becomes 8, so "C:\data\sub\a.txt" is matched as
        // "sub\a.txt". For "C:\data\", skip stays 8 and gives the same result.
        int skip = path.Length;

        if (!path.EndsWith('/') && !path.EndsWith('\\'))
            skip++;

        var infos = new List<SlimFileSystemInfo>();

        // Decoding runs base64 to bytes, then deflate decompression, then a BinaryReader using the
        // library's UTF-8 encoding. The using blocks dispose the readers in reverse order.
        using (var msr = new MemoryStream(Convert.FromBase64String((string)results[0].BaseObject), false))
        using (var ds = new DeflateStream(msr, CompressionMode.Decompress))
        using (var br = new BinaryReader(ds, PrivobexLib.UTF8Encoding))
        {
            while (true)
            {
                try
                {
                    // Each record is a length-prefixed name followed by Int64 ticks, Int32
                    // attributes and Int64 length, and must be read in exactly that order.
                    var fullName = br.ReadString();
                    if (string.IsNullOrEmpty(fullName)) // end marker, PowerShell bitches at byte[0]
                        break;

                    // The ticks are taken as UTC; no time-zone conversion is done here.
                    var lastWriteTime = new DateTime(br.ReadInt64(), DateTimeKind.Utc);
                    var attributes = (FileAttributes)br.ReadInt32();
                    var length = br.ReadInt64();

                    // Entries no longer than the root prefix, such as the root itself, are skipped
                    // before the mask is consulted. All fields are still read first, so the stream
                    // stays aligned.
                    if (fullName.Length > skip && mask.IsMatch(fullName[skip..]))
                    {
                        // The Directory flag alone picks the result type, and the length field is
                        // ignored for directories.
                        if ((attributes & FileAttributes.Directory) != 0)
                        {
                            infos.Add(new SlimDirectoryInfo(fullName, lastWriteTime, attributes));
                        }
                        else
                        {
                            infos.Add(new SlimFileInfo(fullName, lastWriteTime, length, attributes));
                        }
                    }
                }
                catch (EndOfStreamException)
                {
                    // this should never happen, but as we're streaming over the network anyway,
                    // it's probably better to safely handle it than throw exceptions;
                    // we'll just return what we have so far
                    break;
                }
            }
        }

        // Entries keep the order the script wrote them in; nothing is sorted here.
        return infos;
    }

    public async Task MoveDirectoryAsync(string sourceDirName, string destDirName)
    {
        ArgumentException.ThrowIfNullOrEmpty(sourceDirName);
        ArgumentException.ThrowIfNullOrEmpty(destDirName);

        if (!await this.DirectoryExistsAsync(sourceDirName).ConfigureAwait(false))
            throw new DirectoryNotFoundException();

        // No Force is passed, so Move-Item's default conflict handling applies when the
        // destination exists.
        await this.agent.ExecuteCmdLetAsync("Move-Item", Arg("Path", sourceDirName), Arg("Destination", destDirName)).ConfigureAwait(false);
    }
    public async Task MoveFileAsync(string sourceFileName, string targetFileName, bool overwrite)
    {
        ArgumentException.ThrowIfNullOrEmpty(sourceFileName);
        ArgumentException.ThrowIfNullOrEmpty(targetFileName);

        if (!await this.FileExistsAsync(sourceFileName).ConfigureAwait(false))
            throw new FileNotFoundException();

        // The overwrite flag maps directly onto Force, so overwrite is attempted only when it is
        // requested.
        await this.agent.ExecuteCmdLetAsync("Move-Item", Arg("Path", sourceFileName), Arg("Destination", targetFileName), Arg("Force", overwrite)).ConfigureAwait(false);
    }
    public async Task<Stream> OpenFileAsync(string path, FileMode fileMode, FileAccess fileAccess)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);

        // On success the session is handed to PowerShellFileStream and not disposed here. Any
        // failure disposes it before rethrowing.
        AgentPowerShellSession? session = null;
        try
        {
            session = this.agent.GetPowerShell();
            var ps = session.PowerShell;
            ps.AddScript(Scripts.OpenFile);
            ps.AddParameter("path", path);
            ps.AddParameter("fileMode", fileMode);
            ps.AddParameter("fileAccess", fileAccess);

            var output = new PSDataCollection<PSObject>();

            // Begin/EndInvoke are wrapped into a Task, so waiting for the script does not block a
            // thread.
            await Task.Factory.FromAsync(ps.BeginInvoke<PSObject, PSObject>(null, output), ps.EndInvoke).ConfigureAwait(false);

            // Script errors go to the error stream instead of being thrown, so it is checked after
            // invocation. One error is rethrown as itself; several are wrapped together.
            if (ps.Streams.Error.Count == 1)
                throw ps.Streams.Error[0].Exception; // throw underlying exception so that it has full stack trace

            if (ps.Streams.Error.Count > 1)
                throw new AggregateException(ps.Streams.Error.Select(e => e.Exception));

            var fs = new PowerShellFileStream(session, fileAccess);
            // buffers help short streams run faster because they can coalesce small read operations into larger ones
            // and can batch small writes into a single, large PowerShell invocation when flushed.
            return new BufferedStream(fs, 65536);
        }
        catch
        {
            // Runs for any exception, including the error-stream ones thrown above, so a failed
            // open does not leave its session open.
            session?.Dispose();
            throw;
        }
    }
    public async Task SetAttributesAsync(string path, System.IO.FileAttributes fileAttributes)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);

        // The enum's name string, for example "ReadOnly, Archive" for ReadOnly | Archive, is
        // passed for PowerShell to convert back into attributes.
        await this.agent.ExecuteCmdLetAsync("Set-ItemProperty", Arg("Path", path), Arg("Name", "Attributes"), Arg("Value", fileAttributes.ToString().Replace('|', ','))).ConfigureAwait(false);
    }
    public async Task SetLastWriteTimeAsync(string path, DateTime lastModified)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);

        // The property targeted is the UTC last-write time, so the value is applied as a UTC time.
        await this.agent.ExecuteCmdLetAsync("Set-ItemProperty", Arg("Path", path), Arg("Name", "LastWriteTimeUtc"), Arg("Value", lastModified)).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the name/value pairs that the agent's cmdlet and script calls take as parameters.
    /// </summary>
    private static KeyValuePair<string, object?> Arg(string key, object? value) => new(key, value);
    private static SlimFileSystemInfo ConvertFileInfo(PSObject obj)
    {
        // obj is a [System.IO.DirectoryInfo] or [System.IO.FileInfo] type
        dynamic item = obj;
        string fullName = item.FullName;
        // Nullable because a directory object has no Length. A missing length becomes 0 for files
        // below.
        long? length = item.Length;
        DateTime lastWriteTime = item.LastWriteTimeUtc;
        // Same comma-separated attribute parsing as elsewhere in this class.
        var attributes = ((string)item.Attributes)
            .Split(',')
            .Select(a => (FileAttributes)Enum.Parse(typeof(FileAttributes), a.Trim()))
            .Aggregate((a1, a2) => a1 | a2);

        // As in the listing decoder, the Directory flag alone picks which info type is built.
        if ((attributes & FileAttributes.Directory) != 0)
            return new SlimDirectoryInfo(fullName, lastWriteTime, attributes);
        else
            return new SlimFileInfo(fullName, lastWriteTime, length ?? 0, attributes);
    }
}
