/*
 * Extension methods that give an IFileOperationsExecuter blocking twins of its async operations
 * and build higher-level helpers from a few agent primitives. Most sync methods check the agent
 * for null, then block on the matching async call, so they share its results and exceptions.
 * Single-item deletes wrap the name in a one-element array for the batch calls. Byte, text and
 * line helpers all go through OpenFile or OpenFileAsync with FileMode Open, Create or Append.
 * Attribute helpers read the current flags and write them back only when they would change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Privobex.IO;

namespace Privobex.Agents;

public static class FileOperationsExecuter
{
    /// <summary>
    /// Folds the parts left to right through the agent's two-argument CombinePath, so separators
    /// follow the agent's rules: for ["a","b","c"] it returns
    /// CombinePath(CombinePath("a","b"),"c"). No parts gives an empty string, and a single part
    /// comes back unchanged without any agent call.
    /// </summary>
    public static string CombinePath(this IFileOperationsExecuter agent, params string[] paths)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));
        if (paths == null)
            throw new ArgumentNullException(nameof(paths));

        if (paths.Length == 0)
            return string.Empty;
        if (paths.Length == 1)
            return paths[0];

        var combined = paths[0];
        for (int i = 1; i < paths.Length; i++)
            combined = agent.CombinePath(combined, paths[i]);

        return combined;
    }
    /// <summary>
    /// Uses the agent's DirectorySeparator, so the result follows the agent's path style rather
    /// than this process's; handling of a null path is left to PathEx.MakeCanonical.
    /// </summary>
    public static string CanonicalizePath(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return PathEx.MakeCanonical(path, agent.DirectorySeparator);
    }
    public static void CopyFile(this IFileOperationsExecuter agent, string sourcePath, string targetPath, bool overwrite)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        // GetAwaiter().GetResult() blocks until the task completes and rethrows its exception
        // as-is rather than wrapped in an AggregateException; the synchronous wrappers below
        // follow the same pattern.
        agent.CopyFileAsync(sourcePath, targetPath, overwrite).GetAwaiter().GetResult();
    }
    public static SlimDirectoryInfo GetDirectoryInfo(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.GetDirectoryInfoAsync(path).GetAwaiter().GetResult();
    }
    public static IList<SlimFileSystemInfo> GetFileSystemInfos(this IFileOperationsExecuter agent, string path, MaskingContext mask)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.GetFileSystemInfosAsync(path, mask).GetAwaiter().GetResult();
    }
    public static SlimFileInfo GetFileInfo(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.GetFileInfoAsync(path).GetAwaiter().GetResult();
    }
    public static bool FileExists(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.FileExistsAsync(path).GetAwaiter().GetResult();
    }
    public static bool DirectoryExists(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.DirectoryExistsAsync(path).GetAwaiter().GetResult();
    }
    public static void CreateDirectory(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.CreateDirectoryAsync(path).GetAwaiter().GetResult();
    }
    public static void DeleteFiles(this IFileOperationsExecuter agent, string[] fileNames)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.DeleteFilesAsync(fileNames).GetAwaiter().GetResult();
    }
    public static void ClearDirectory(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.ClearDirectoryAsync(path).GetAwaiter().GetResult();
    }
    public static void DeleteDirectories(this IFileOperationsExecuter agent, string[] directoryNames)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.DeleteDirectoriesAsync(directoryNames).GetAwaiter().GetResult();
    }
    /// <summary>
    /// The caller owns the returned stream and must dispose it, as the read and write helpers below
    /// do with using.
    /// </summary>
    public static Stream OpenFile(this IFileOperationsExecuter agent, string path, FileMode fileMode, FileAccess fileAccess)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.OpenFileAsync(path, fileMode, fileAccess).GetAwaiter().GetResult();
    }
    public static void SetAttributes(this IFileOperationsExecuter agent, string path, FileAttributes fileAttributes)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.SetAttributesAsync(path, fileAttributes).GetAwaiter().GetResult();
    }
    public static void SetLastWriteTime(this IFileOperationsExecuter agent, string path, DateTime lastModified)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.SetLastWriteTimeAsync(path, lastModified).GetAwaiter().GetResult();
    }
    public static FileAttributes GetAttributes(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.GetAttributesAsync(path).GetAwaiter().GetResult();
    }
    public static void FileCopyBatch(this IFileOperationsExecuter agent, string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.FileCopyBatchAsync(sourceDirName, sourceFileNames, destDirName, destFileNames, overwrite, createDirectory).GetAwaiter().GetResult();
    }
    public static void MoveDirectory(this IFileOperationsExecuter agent, string sourceDirName, string destDirName)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.MoveDirectoryAsync(sourceDirName, destDirName).GetAwaiter().GetResult();
    }
    public static void MoveFile(this IFileOperationsExecuter agent, string sourceFileName, string targetFileName, bool overwrite)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.MoveFileAsync(sourceFileName, targetFileName, overwrite).GetAwaiter().GetResult();
    }
    public static string GetBaseWorkingDirectory(this IFileOperationsExecuter agent)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.GetBaseWorkingDirectoryAsync().GetAwaiter().GetResult();
    }
    public static void CreateZipFile(this IFileOperationsExecuter agent, string sourcePath, string targetFileName)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.CreateZipFileAsync(sourcePath, targetFileName).GetAwaiter().GetResult();
    }
    public static void ExtractZipFile(this IFileOperationsExecuter agent, string sourceFileName, string targetPath, FileCreationOptions options)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.ExtractZipFileAsync(sourceFileName, targetPath, options).GetAwaiter().GetResult();
    }

    /// <summary>
    /// fileName is validated inside DeleteFileAsync, so a null or empty name throws
    /// ArgumentNullException from this call too.
    /// </summary>
    public static void DeleteFile(this IFileOperationsExecuter agent, string fileName)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.DeleteFileAsync(fileName).GetAwaiter().GetResult();
    }
    /// <summary>
    /// Deletes a file from the agent.
    /// </summary>
    /// <param name="agent">Agent object.</param>
    /// <param name="fileName">Full path and file name.</param>
    public static Task DeleteFileAsync(this IFileOperationsExecuter agent, string fileName)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));
        // An empty name is rejected with ArgumentNullException as well, before anything reaches
        // the agent.
        if (string.IsNullOrEmpty(fileName))
            throw new ArgumentNullException(nameof(fileName));
        
        // Reuses the batch delete with a one-element array and hands back its task without
        // awaiting it.
        return agent.DeleteFilesAsync([fileName]);
    }

    public static void DeleteDirectory(this IFileOperationsExecuter agent, string dirName)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.DeleteDirectoryAsync(dirName).GetAwaiter().GetResult();
    }
    /// <summary>
    /// Deletes a directory on the agent.
    /// </summary>
    /// <param name="agent">Agent object.</param>
    /// <param name="dirName">Full path and directory name.</param>
    public static Task DeleteDirectoryAsync(this IFileOperationsExecuter agent, string dirName)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));
        // As with DeleteFileAsync, an empty directory name also throws ArgumentNullException.
        if (string.IsNullOrEmpty(dirName))
            throw new ArgumentNullException(nameof(dirName));

        return agent.DeleteDirectoriesAsync([dirName]);
    }

    public static byte[] ReadFileBytes(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.ReadFileBytesAsync(path).GetAwaiter().GetResult();
    }
    /// <summary>
    /// Reads all bytes of the specified file on the agent.
    /// </summary>
    /// <param name="agent">Agent object.</param>
    /// <param name="path">File path.</param>
    /// <returns>Bytes of the specified file.</returns>
    public static async Task<byte[]> ReadFileBytesAsync(this IFileOperationsExecuter agent, string path)
    {
        ArgumentNullException.ThrowIfNull(agent);

        // FileMode.Open does not create a missing file, and read-only access is enough for this
        // helper.
        using var stream = await agent.OpenFileAsync(path, FileMode.Open, FileAccess.Read).ConfigureAwait(false); // net48: Stream is not IAsyncDisposable

        // The buffer is sized from stream.Length up front, so a zero-length file gives an empty
        // array.
        var bytes = new byte[stream.Length];
        // Reads until bytes.Length bytes have arrived or the stream ends; with throwOnEndOfStream
        // false a short stream does not throw, and any unread tail of the array keeps its zero
        // bytes.
        await stream.ReadAtLeastAsync(bytes, bytes.Length, throwOnEndOfStream: false).ConfigureAwait(false);

        return bytes;
    }

    public static void WriteFileBytes(this IFileOperationsExecuter agent, string path, byte[] bytes)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.WriteFileBytesAsync(path, bytes).GetAwaiter().GetResult();
    }
    /// <summary>
    /// Writes the bytes to a file on the agent.
    /// </summary>
    /// <param name="agent">Agent object.</param>
    /// <param name="path">File path.</param>
    /// <param name="bytes">File contents.</param>
    public static async Task WriteFileBytesAsync(this IFileOperationsExecuter agent, string path, byte[] bytes)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        // FileMode.Create makes a new file or truncates an existing one, so afterwards the file
        // holds exactly the given bytes.
        using var stream = await agent.OpenFileAsync(path, FileMode.Create, FileAccess.Write).ConfigureAwait(false); // net48: Stream is not IAsyncDisposable
        await stream.WriteAsync(new ReadOnlyMemory<byte>(bytes)).ConfigureAwait(false);
    }

    public static string ReadAllText(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.ReadAllTextAsync(path).GetAwaiter().GetResult();
    }
    public static string ReadAllText(this IFileOperationsExecuter agent, string path, System.Text.Encoding encoding)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.ReadAllTextAsync(path, encoding).GetAwaiter().GetResult();
    }
    /// <summary>
    /// Reads all text of the specified file on the agent.
    /// </summary>
    /// <param name="agent">Agent object.</param>
    /// <param name="path">File path.</param>
    /// <returns>Text of the specified file.</returns>
    public static Task<string> ReadAllTextAsync(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        // The overload without an encoding always reads as PrivobexLib.UTF8Encoding.
        return agent.ReadAllTextAsync(path, Privobex.PrivobexLib.UTF8Encoding);
    }
    /// <summary>
    /// Reads all text of the specified file on the agent.
    /// </summary>
    /// <param name="agent">Agent object.</param>
    /// <param name="path">File path.</param>
    /// <param name="encoding">Character encoding to use when reading the file.</param>
    /// <returns>Text of the specified file.</returns>
    public static async Task<string> ReadAllTextAsync(this IFileOperationsExecuter agent, string path, System.Text.Encoding encoding)
    {
        ArgumentNullException.ThrowIfNull(agent);
        using var stream = await agent.OpenFileAsync(path, FileMode.Open, FileAccess.Read).ConfigureAwait(false); // net48: Stream is not IAsyncDisposable

        // This StreamReader constructor also detects a byte order mark, which can override the
        // given encoding; disposing the reader disposes the agent stream too.
        using var streamReader = new StreamReader(stream, encoding);
        return await streamReader.ReadToEndAsync().ConfigureAwait(false);
    }

    public static IEnumerable<string> ReadAllLines(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        // Goes through the encoding overload, which blocks on ReadAllLinesAsync.
        return agent.ReadAllLines(path, Privobex.PrivobexLib.UTF8Encoding);
    }
    public static IEnumerable<string> ReadAllLines(this IFileOperationsExecuter agent, string path, System.Text.Encoding encoding)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.ReadAllLinesAsync(path, encoding).GetAwaiter().GetResult();
    }

    public static Task<IEnumerable<string>> ReadAllLinesAsync(this IFileOperationsExecuter agent, string path)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.ReadAllLinesAsync(path, Privobex.PrivobexLib.UTF8Encoding);
    }
    public static async Task<IEnumerable<string>> ReadAllLinesAsync(this IFileOperationsExecuter agent, string path, System.Text.Encoding encoding)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        MemoryStream bufferStream;

        // The whole file is copied into memory and the agent stream is disposed before this method
        // returns, so no file handle stays open while the caller enumerates lines.
        using (var sourceStream = await agent.OpenFileAsync(path, FileMode.Open, FileAccess.Read).ConfigureAwait(false)) // net48: Stream is not IAsyncDisposable
        {
            // Capacity starts at the file length so the copy does not have to grow the buffer.
            bufferStream = new MemoryStream((int)sourceStream.Length);
            await sourceStream.CopyToAsync(bufferStream).ConfigureAwait(false);
        }

        // The copy leaves the MemoryStream positioned at its end, which is why LineBuffer rewinds
        // before each pass; lines are decoded lazily only when enumerated.
        return new LineBuffer(new StreamReader(bufferStream, encoding));
    }

    public static void WriteAllText(this IFileOperationsExecuter agent, string path, string contents)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.WriteAllText(path, contents, Privobex.PrivobexLib.UTF8Encoding);
    }
    public static void WriteAllText(this IFileOperationsExecuter agent, string path, string contents, System.Text.Encoding encoding)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        // Disposing the writer flushes buffered text and disposes the stream from OpenFile;
        // FileMode.Create truncates any existing content first.
        using (var stream = new StreamWriter(agent.OpenFile(path, FileMode.Create, FileAccess.Write), encoding))
        {
            stream.Write(contents);
        }
    }

    public static Task WriteAllTextAsync(this IFileOperationsExecuter agent, string path, string contents)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.WriteAllTextAsync(path, contents, Privobex.PrivobexLib.UTF8Encoding);
    }
    public static async Task WriteAllTextAsync(this IFileOperationsExecuter agent, string path, string contents, System.Text.Encoding encoding)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        var stream = await agent.OpenFileAsync(path, FileMode.Create, FileAccess.Write).ConfigureAwait(false);
        
        // The writer takes over the stream, so its disposal at method end flushes the text and
        // closes the agent stream.
        using var writer = new StreamWriter(stream, encoding);
        await writer.WriteAsync(contents).ConfigureAwait(false);
    }

    public static void AppendAllText(this IFileOperationsExecuter agent, string path, string contents)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.AppendAllText(path, contents, Privobex.PrivobexLib.UTF8Encoding);
    }
    public static void AppendAllText(this IFileOperationsExecuter agent, string path, string contents, System.Text.Encoding encoding)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        // FileMode.Append creates a missing file and otherwise writes after the existing content;
        // disposing the writer flushes and closes the stream.
        using var stream = new StreamWriter(agent.OpenFile(path, FileMode.Append, FileAccess.Write), encoding);
        stream.Write(contents);
    }

    public static Task AppendAllTextAsync(this IFileOperationsExecuter agent, string path, string contents)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        return agent.AppendAllTextAsync(path, contents, Privobex.PrivobexLib.UTF8Encoding);
    }
    public static async Task AppendAllTextAsync(this IFileOperationsExecuter agent, string path, string contents, System.Text.Encoding encoding)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        var stream = await agent.OpenFileAsync(path, FileMode.Append, FileAccess.Write).ConfigureAwait(false);
        
        using var writer = new StreamWriter(stream, encoding);
        await writer.WriteAsync(contents).ConfigureAwait(false);
    }

    public static void AddAttributes(this IFileOperationsExecuter agent, string path, FileAttributes attributes)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.AddAttributesAsync(path, attributes).GetAwaiter().GetResult();
    }
    /// <summary>
    /// Adds the specified attributes to the specified path on the agent.
    /// </summary>
    /// <param name="agent">Agent object.</param>
    /// <param name="path">File path.</param>
    /// <param name="attributes">Attributes to add.</param>
    public static async Task AddAttributesAsync(this IFileOperationsExecuter agent, string path, FileAttributes attributes)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        var currentAttr = await agent.GetAttributesAsync(path).ConfigureAwait(false);
        // Sets only when some requested flag is missing: with current ReadOnly|Archive and Hidden
        // requested, (current & Hidden) is 0, so it writes ReadOnly|Archive|Hidden; if every
        // requested flag is already set, no write happens.
        if ((currentAttr & attributes) != attributes)
            await agent.SetAttributesAsync(path, currentAttr | attributes).ConfigureAwait(false);
    }

    public static void RemoveAttributes(this IFileOperationsExecuter agent, string path, FileAttributes attributes)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        agent.RemoveAttributesAsync(path, attributes).GetAwaiter().GetResult();
    }
    /// <summary>
    /// Removes the specified attributes from the specified path on the agent.
    /// </summary>
    /// <param name="agent">Agent object.</param>
    /// <param name="path">File path.</param>
    /// <param name="attributes">Attributes to remove.</param>
    public static async Task RemoveAttributesAsync(this IFileOperationsExecuter agent, string path, FileAttributes attributes)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        var currentAttr = await agent.GetAttributesAsync(path).ConfigureAwait(false);
        // Writes only when at least one flag to remove is present: current ReadOnly|Hidden minus
        // Hidden becomes ReadOnly; if none of the flags are set, no write happens.
        if ((currentAttr & attributes) != 0)
            await agent.SetAttributesAsync(path, currentAttr & ~attributes).ConfigureAwait(false);
    }

    /// <summary>
    /// Lines are enumerable many times. Each enumeration rewinds the stream to 0 and discards
    /// anything the reader buffered from an earlier pass. Two enumerations at the same time would
    /// share one reader.
    /// </summary>
    private sealed class LineBuffer(StreamReader reader) : IEnumerable<string>
    {
        public IEnumerator<string> GetEnumerator()
        {
            reader.BaseStream.Position = 0;
            reader.DiscardBufferedData();
            // ReadLine returns null only at end of data, so an empty file yields no lines and a
            // final line without a newline is still returned.
            string line = reader.ReadLine();
            while (line != null)
            {
                yield return line;
                line = reader.ReadLine();
            }
        }

        /// <summary>
        /// The non-generic enumerator reuses the generic iterator, so it rewinds the same way.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
