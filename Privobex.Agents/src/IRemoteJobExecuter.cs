/*
 * Runs a RemoteJob asynchronously through an executer, plus a helper that builds a temp-directory
 * cleanup job, optionally forwards its log messages, and runs it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Diagnostics;

namespace Privobex.Agents;

public interface IRemoteJobExecuter
{
    public Task<object> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken);
}

// net48 has no default interface methods: CleanTempDirectoryAsync is an extension method instead.
public static class RemoteJobExecuter
{
    public static async Task CleanTempDirectoryAsync(this IRemoteJobExecuter executer, ILogSink log = null, int purgeAfterDays = 30, CancellationToken cancellationToken = default)
    {
        // Zero is accepted; only negative day counts are rejected, before any job is built.
        if (purgeAfterDays < 0)
            throw new ArgumentOutOfRangeException(nameof(purgeAfterDays));

        var job = new CleanTempDirectoryJob
        {
            PurgeAfterDays = purgeAfterDays,
        };
        // Subscribing before execution lets messages raised while the job runs reach the sink.
        if (log != null)
            job.MessageLogged += (s, e) => log.Log(e);

        await executer.ExecuteJobAsync(job, cancellationToken).ConfigureAwait(false);
    }
}
