#nullable enable

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster;

namespace Privobex;

public static class ProcessExtensions
{
    /// <summary>
    /// Waits for the process to exit and starts output and error readers that complete when the process exits.
    /// Returns a task that completes when the process exits and the output/error readers have completed (or cancellation is requested).
    /// </summary>
    public static async Task SafeWaitForExitAsync(this Process process, Action<string> outputReceived, Action<string> errorReceived, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(process);
        ArgumentNullException.ThrowIfNull(outputReceived);
        ArgumentNullException.ThrowIfNull(errorReceived);

        // Cancelling this source after process exit only stops the readers; the caller's token is
        // never cancelled by it.
        using var cts = new CancellationTokenSource();
        // Readers stop on either the grace-period timeout or the caller's cancellation, whichever
        // comes first.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken);

        // start readers that will return when process exits (they'll observe EOF) or when cancelled
        var readOutput = ReadStreamAsync(process.StandardOutput, outputReceived, linked.Token);
        var readError = ReadStreamAsync(process.StandardError, errorReceived, linked.Token);

        // wait for process exit first
        await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);

        // if readers have not completed, request a short grace period before forcing cancellation
        if (!readOutput.IsCompleted || !readError.IsCompleted)
            cts.CancelAfter(TimeSpan.FromMilliseconds(250));

        // wait for readers to finish (they will observe EOF when process exited or be cancelled)
        await Task.WhenAll(readOutput, readError).ConfigureAwait(false);
    }

    /// <summary>
    /// Calls the handler once per line until end of stream, cancellation or a read error, and never
    /// throws.
    /// </summary>
    internal static async Task ReadStreamAsync(TextReader input, Action<string> handler, CancellationToken cancellationToken)
    {
        // A read failure, including cancellation, ends reading quietly; a handler failure skips only
        // that line, and lines already passed to the handler stay delivered.
        try
        {
            string? line;

            while ((line = await input.ReadLineAsync(cancellationToken).ConfigureAwait(false)) != null)
            {
                try
                {
                    handler(line);
                }
                catch
                {
                    // keep draining the stream so the child process never blocks on a full pipe
                }
            }
        }
        catch
        {
            // swallow reader exceptions so they don't surface as unobserved task exceptions
        }
    }
}
