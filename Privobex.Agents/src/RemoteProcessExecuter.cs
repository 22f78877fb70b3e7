/*
 * Extension helpers for IRemoteProcessExecuter. They escape arguments for the target platform,
 * append them to a start info, run a process while collecting its output and exit code, and read
 * an environment variable synchronously. Escaping picks single-quote shell rules when the agent is
 * an ILinuxFileOperationsExecuter and Windows quoting rules otherwise. CaptureOutputAsync wires
 * RemoteProcessOutput's handlers to the process before starting it, and those handlers append
 * stdout and stderr lines into one locked list. RemoteProcessStartInfo is the serializable bag of
 * settings passed to CreateProcess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.Agents;

public static class RemoteProcessExecuter
{
    /// <summary>
    /// Blocks the calling thread until the async lookup completes.
    /// </summary>
    public static string? GetEnvironmentVariableValue(this IRemoteProcessExecuter agent, string name)
    {
        ArgumentNullException.ThrowIfNull(agent, nameof(agent));
        return agent.GetEnvironmentVariableValueAsync(name).GetAwaiter().GetResult();
    }
    public static string EscapeArg(this IRemoteProcessExecuter agent, string arg)
    {
        ArgumentNullException.ThrowIfNull(arg, nameof(arg));

        // Chooses quoting by the agent's interface type, not by inspecting the argument.
        return agent is ILinuxFileOperationsExecuter ? EscapeLinuxArg(arg) : EscapeWindowsArg(arg);
    }
    public static void AppendArgs(this RemoteProcessStartInfo startInfo, IRemoteProcessExecuter agent, params string?[] args)
    {
        AppendArgs(startInfo, agent, (IEnumerable<string?>)args);
    }
    /// <summary>
    /// Null arguments are dropped, and the rest are joined with spaces after any existing text. For
    /// example, Arguments "-v" with args "my file" and null on Linux gives "-v 'my file'".
    /// </summary>
    public static void AppendArgs(this RemoteProcessStartInfo startInfo, IRemoteProcessExecuter agent, IEnumerable<string?> args)
    {
        if (startInfo.Arguments == null)
            startInfo.Arguments = "";
        else
            startInfo.Arguments += " ";

        startInfo.Arguments += string.Join(" ", args.Where(a => a != null).Select(agent.EscapeArg));
    }
    /// <summary>
    /// Wraps the argument in single quotes and turns each embedded quote into '\''. For example,
    /// it's becomes 'it'\''s'.
    /// </summary>
    internal static string EscapeLinuxArg(string arg)
    {
        // first check if any characters need to be escaped; if not just return it
        if (arg.Length > 0)
        {
            // Only letters, digits and / - _ . pass unquoted. An empty string falls through and
            // becomes '', so it stays a distinct argument.
            if (arg.All(c => char.IsLetterOrDigit(c) || c == '/' || c == '-' || c == '_' || c == '.'))
                return arg;
        }

        // single-quoting requires no other escape sequences; to escape a single-quote, just add a single-quote to break out of single-quote string and an escaped single-quote.
        return $"'{arg.Replace("'", @"'\''", StringComparison.Ordinal)}'";
    }
    internal static string EscapeWindowsArg(string arg)
    {
        // first check if any characters need to be escaped; if not just return it
        if (arg.Length > 0)
        {
            // An empty string falls through and becomes "", so it is not lost from the command
            // line.
            if (!arg.Any(c => char.IsWhiteSpace(c) || c == '\\' || c == '"'))
                return arg;
        }

        var builder = new StringBuilder();
        builder.Append('"');

        // Counts the run of backslashes just emitted, because only a run that ends at a quote, or
        // at the closing quote, must be doubled.
        var backslash = 0;
        foreach (char c in arg)
        {
            if (c == '"')
            {
                // Preceding backslashes need to be doubled since they are followed by a double-quote which itself needs to be escaped.
                // Then the double-quote needs to be escaped which is done with a single backslash.
                builder.Append('\\', backslash);
                // For example, the four characters a\"b become "a\\\"b". The pending backslash is
                // doubled, then one more escapes the quote.
                builder.Append('\\', 1);
                builder.Append('"');
                backslash = 0;
            }
            else if (c == '\\')
            {
                // It doesn't matter what we emit here since we don't know if this is going to be preceding a double-quote yet
                builder.Append('\\');
                backslash++;
            }
            else
            {
                builder.Append(c);
                backslash = 0;
            }
        }
        // if the backslash is at the end of the string then we need to escape any backslashes because the ending
        // double-quote needs to be escaped, else if we starting emitting the last character we risk making it the start of an escape sequence.
        builder.Append('\\', backslash);
        // For example, C:\dir\ becomes "C:\dir\\", so the final backslash cannot escape the
        // closing quote.
        builder.Append('"');

        return builder.ToString();
    }
    public static async Task<RemoteProcessOutput> CaptureOutputAsync(this IRemoteProcessExecuter agent, RemoteProcessStartInfo startInfo, CancellationToken cancellationToken)
    {
        var output = new RemoteProcessOutput();
        using (var process = agent.CreateProcess(startInfo))
        {
            process.OutputDataReceived += output.OnOutputDataReceived;
            process.ErrorDataReceived += output.OnErrorDataReceived;
            // The handlers are attached before Start, so output arriving right after launch is not
            // missed.
            process.Start();

            await process.WaitAsync(cancellationToken);

            // A missing exit code is reported as -1.
            output.ExitCode = process.ExitCode ?? -1;
            return output;
        }
    }
}

/// <summary>
/// Represents the output of an RemoteProcess.
/// </summary>
[Serializable]
public sealed class RemoteProcessOutput
{
    /// <summary>
    /// Both handlers append to this one list under a lock on it, so the lines keep a single arrival
    /// order across stdout and stderr.
    /// </summary>
    private readonly List<RemoteProcessOutputLine> lines = new();

    internal RemoteProcessOutput()
    {
    }
    /// <summary>
    /// Gets a read-only list of stdout/stderr lines.
    /// </summary>
    public IReadOnlyList<RemoteProcessOutputLine> Lines => this.lines.AsReadOnly();
    /// <summary>
    /// Gets the exit code of the process.
    /// </summary>
    public int ExitCode { get; internal set; }

    internal void OnOutputDataReceived(object? sender, ProcessDataReceivedEventArgs e) { lock (this.lines) this.lines.Add(new RemoteProcessOutputLine(false, e.Data)); } // stdout and stderr events come on different threads
    internal void OnErrorDataReceived(object? sender, ProcessDataReceivedEventArgs e) { lock (this.lines) this.lines.Add(new RemoteProcessOutputLine(true, e.Data)); } // stdout and stderr events come on different threads
}

/// <summary>
/// Represents a line from the output of a RemoteProcess.
/// </summary>
[Serializable]
public struct RemoteProcessOutputLine : IEquatable<RemoteProcessOutputLine>
{
    internal RemoteProcessOutputLine(bool isError, string? line)
    {
        this.IsError = isError;
        this.Line = line;
    }
    /// <summary>
    /// Gets a value indicating if the line was from stdout or stderr.
    /// </summary>
    public bool IsError { get; }
    /// <summary>
    /// Gets the line that was written to stdout or stderr.
    /// </summary>
    public string? Line { get; }

    public override string ToString()
    {
        // A null line prints "(null)" whichever stream it came from.
        return Line != null ? (this.IsError ? "ERR: " : "OUT: ") + this.Line : "(null)";
    }
    public override bool Equals(object? obj)
    {
        if (obj is RemoteProcessOutputLine other)
            return Equals(other);
        else
            return false;
    }
    public bool Equals(RemoteProcessOutputLine other)
    {
        return this.IsError == other.IsError && this.Line == other.Line;
    }
    public override int GetHashCode()
    {
        // The hash uses only Line, so an OUT line and an ERR line with the same text share a hash
        // while still being unequal. This stays consistent with Equals.
        return this.Line?.GetHashCode() ?? 0;
    }

    public static bool operator ==(RemoteProcessOutputLine line1, RemoteProcessOutputLine line2)
    {
        return line1.Equals(line2);
    }
    public static bool operator !=(RemoteProcessOutputLine line1, RemoteProcessOutputLine line2)
    {
        return !(line1 == line2);
    }
}

[Serializable]
public sealed class RemoteProcessStartInfo
{
    /// <summary>
    /// Created once with no setter, so callers change its contents rather than replace it. Values
    /// may be null.
    /// </summary>
    public IDictionary<string, string?> EnvironmentVariables { get; } = new Dictionary<string, string?>();
    public string? Arguments { get; set; }
    public string? FileName { get; set; }
    public string? WorkingDirectory { get; set; }
    public string? OutputFileName { get; set; }
    public bool RedirectStandardInput { get; set; }
    public bool UseUTF8ForStandardOutput { get; set; }
    public bool UseUTF8ForStandardError { get; set; }
}
