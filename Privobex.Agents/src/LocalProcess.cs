using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.IO;

namespace Privobex.Agents
{
    public sealed class LocalProcess : IRemoteProcess
    {
        private readonly Process process;
        private readonly string workingDirectory;
        private Stream outputStream;
        private readonly object stateLock = new object();

        private bool started;
        private bool disposed;
        private Task processTask;

        /// <summary>
        /// Output and error are always redirected so they can be raised as events or written to a
        /// file; shell execution must be off for that.
        /// </summary>
        public LocalProcess(RemoteProcessStartInfo startInfo)
        {
            ArgumentNullException.ThrowIfNull(startInfo, nameof(startInfo));

            this.process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = startInfo.FileName,
                    Arguments = startInfo.Arguments,
                    WorkingDirectory = startInfo.WorkingDirectory,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = startInfo.RedirectStandardInput,
                    CreateNoWindow = true
                }
            };

            if (startInfo.UseUTF8ForStandardOutput)
                this.process.StartInfo.StandardOutputEncoding = PrivobexLib.UTF8Encoding;
            if (startInfo.UseUTF8ForStandardError)
                this.process.StartInfo.StandardErrorEncoding = PrivobexLib.UTF8Encoding;

            this.workingDirectory = startInfo.WorkingDirectory;
            this.OutputFileName = startInfo.OutputFileName;

            foreach (var variable in startInfo.EnvironmentVariables)
                this.process.StartInfo.EnvironmentVariables[variable.Key] = variable.Value;
        }

        public event EventHandler<ProcessDataReceivedEventArgs> OutputDataReceived;
        public event EventHandler<ProcessDataReceivedEventArgs> ErrorDataReceived;
        public event EventHandler Exited;

        /// <summary>
        /// Null until the process has both started and exited.
        /// </summary>
        public int? ExitCode
        {
            get
            {
                lock (this.stateLock)
                {
                    if (!this.started || !this.process.HasExited)
                        return null;

                    return this.process.ExitCode;
                }
            }
        }
        public string OutputFileName { get; }
        public TextWriter StandardInput => this.process.StandardInput;

        /// <summary>
        /// Returns when either the process and its readers finish or the token is cancelled;
        /// exceptions from the process task are swallowed and only cancellation is thrown.
        /// </summary>
        public async Task WaitAsync(CancellationToken cancellationToken)
        {
            if (!this.started)
                throw new InvalidOperationException("The process has not been started.");

            // CancellationToken.None so the wait on the handle itself is not aborted by the token
            // being watched.
            var cancellation = cancellationToken.WaitHandle.AsTask(CancellationToken.None);
            try
            {
                await Task.WhenAny(cancellation, this.processTask).ConfigureAwait(false);
            }
            catch
            {
            }

            cancellationToken.ThrowIfCancellationRequested();
        }
        public void Wait(CancellationToken cancellationToken)
        {
            if (!this.started)
                throw new InvalidOperationException("The process has not been started.");

            var cancellation = cancellationToken.WaitHandle.AsTask(CancellationToken.None);
            try
            {
                Task.WhenAny(cancellation, this.processTask).Wait(CancellationToken.None);
            }
            catch
            {
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Not restartable: a second call throws even after the process exits.
        /// </summary>
        public void Start()
        {
            lock (this.stateLock)
            {
                if (this.started)
                    throw new InvalidOperationException("The process has already been started.");

                if (!string.IsNullOrEmpty(this.workingDirectory) && !DirectoryEx.Exists(this.workingDirectory))
                    throw new InvalidOperationException("The specified working directory " + this.workingDirectory + " does not exist.");

                // With an output file, standard output goes to that file instead of
                // OutputDataReceived events.
                if (!string.IsNullOrWhiteSpace(this.OutputFileName))
                {
                    try
                    {
                        this.outputStream = FileEx.Open(this.OutputFileName, FileMode.Create, System.IO.FileAccess.Write, FileShare.None);
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException("Cannot create file " + this.OutputFileName + " for process output: " + ex.Message);
                    }
                }

                this.process.Start();
                this.started = true;
                // started is set before the reader task is created so ExitCode and Wait see a
                // consistent state under the lock.
                this.processTask = Task.Run(() => this.ReadProcessOutputAsync());
            }
        }
        public void Terminate()
        {
            lock (this.stateLock)
            {
                if (!this.started)
                    throw new InvalidOperationException("The process has not been started.");

                this.process.Kill();
            }
        }

        public void Dispose()
        {
            if (!this.disposed)
            {
                this.process?.Dispose();
                this.outputStream?.Dispose();
                this.disposed = true;
            }
        }

        private void OnErrorDataReceived(ProcessDataReceivedEventArgs e) => this.ErrorDataReceived?.Invoke(this, e);
        private void OnOutputDataReceived(ProcessDataReceivedEventArgs e) => this.OutputDataReceived?.Invoke(this, e);
        private void OnExited(EventArgs e) => this.Exited?.Invoke(this, e);

        /// <summary>
        /// Exited fires only after both streams are drained and the process has exited, so no
        /// output events follow it.
        /// </summary>
        private async Task ReadProcessOutputAsync()
        {
            var outputReader = this.outputStream == null
                ? Task.Run(() => ReadProcessLinesAsync(this.process.StandardOutput, OnOutputDataReceived))
                : Task.Run(() => CopyProcessLinesToFileAsync(this.process.StandardOutput, this.outputStream));

            var errorReceiver = Task.Run(() => ReadProcessLinesAsync(this.process.StandardError, OnErrorDataReceived));

            await Task.WhenAll(outputReader, errorReceiver, this.process.WaitForExitAsync()).ConfigureAwait(false);
            this.OnExited(EventArgs.Empty);
        }
        private static async Task ReadProcessLinesAsync(StreamReader reader, Action<ProcessDataReceivedEventArgs> raiseEvent)
        {
            string line;
            // A null line means the stream reached end of file.
            while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
            {
                try
                {
                    // A throwing handler must not stop reading, or the process could block on a
                    // full pipe.
                    raiseEvent(new ProcessDataReceivedEventArgs(line));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Copies raw characters in 4096-char blocks, so line breaks are kept as written rather
        /// than split into lines.
        /// </summary>
        private static async Task CopyProcessLinesToFileAsync(StreamReader reader, Stream stream)
        {
            using var writer = new StreamWriter(stream, PrivobexLib.UTF8Encoding);
            var buffer = new char[4096];
            int count = await reader.ReadBlockAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
            while (count > 0)
            {
                await writer.WriteAsync(buffer, 0, count).ConfigureAwait(false);
                count = await reader.ReadBlockAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
            }
        }


        Task IRemoteProcess.StartAsync(CancellationToken cancellationToken) { this.Start(); return Task.CompletedTask; }
        public Task TerminateAsync(CancellationToken cancellationToken) { this.Terminate(); return Task.CompletedTask; }
        ValueTask IAsyncDisposable.DisposeAsync() { this.Dispose(); return default; }
    }
}
