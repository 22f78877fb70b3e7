using System;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Diagnostics;

namespace Privobex.Agents;

public interface IRemoteJobExecuter
{
    public Task<object> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken);

    /// <summary>
    /// Runs a CleanTempDirectoryJob on the agent. The job's log messages are forwarded only when a
    /// sink is supplied.
    /// </summary>
    public async Task CleanTempDirectoryAsync(ILogSink log = null, int purgeAfterDays = 30, CancellationToken cancellationToken = default)
    {
        // Zero is allowed. Only negative values are rejected.
        if (purgeAfterDays < 0)
            throw new ArgumentOutOfRangeException(nameof(purgeAfterDays));

        var job = new CleanTempDirectoryJob
        {
            PurgeAfterDays = purgeAfterDays,
        };
        if (log != null)
            job.MessageLogged += (s, e) => log.Log(e);

        await this.ExecuteJobAsync(job, cancellationToken).ConfigureAwait(false);
    }
}
