using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.Agents
{
    public sealed class LocalJobExecuter : IRemoteJobExecuter
    {
        /// <summary>
        /// Runs the job in-process but through a serialize/deserialize round trip, so the job sees
        /// the same data it would get from a remote agent.
        /// </summary>
        public async Task<object> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken)
        {
            if (job == null)
                throw new ArgumentNullException(nameof(job));

            using var remoteJob = DuplicateJob(job);
            // Data the copy posts is handed back to the caller's job as a read-only stream, as if
            // it came from the wire.
            remoteJob.PostData = new Action<byte[]>(
                d => job.NotifyDataReceived(new MemoryStream(d, false))
            );
            // ensure remoteJob is running in background thread before awaiting, for longer running jobs like processes
            await Task.Yield();
            return DuplicateResponse(await remoteJob.ExecuteAsync(cancellationToken).ConfigureAwait(false), remoteJob, job);
        }

        /// <summary>
        /// Requires the job type to have a public parameterless constructor for
        /// Activator.CreateInstance.
        /// </summary>
        private static RemoteJob DuplicateJob(RemoteJob job)
        {
            using var memory = new MemoryStream();
            job.Serialize(memory);
            memory.Position = 0;

            var clone = (RemoteJob)Activator.CreateInstance(job.GetType());
            clone.Deserialize(memory);

            return clone;
        }
        /// <summary>
        /// The copy serializes the result and the caller's job deserializes it, so the caller never
        /// gets the copy's object directly.
        /// </summary>
        private static object DuplicateResponse(object result, RemoteJob remoteJob, RemoteJob localJob)
        {
            using var memory = new MemoryStream();

            remoteJob.SerializeResponse(memory, result);
            memory.Position = 0;

            return localJob.DeserializeResponse(memory);
        }
    }
}
