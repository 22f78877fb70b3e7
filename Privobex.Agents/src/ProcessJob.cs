using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.IO;
using Privobex.Serialization;

namespace Privobex.Agents
{
    internal sealed class ProcessJob : RemoteJob
    {
        private LocalProcess process;

        public event EventHandler<ProcessDataReceivedEventArgs> OutputDataReceived;
        public event EventHandler<ProcessDataReceivedEventArgs> ErrorDataReceived;

        public string FileName { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public string OutputFileName { get; set; }
        public bool RedirectStandardInput { get; set; }
        public bool UseUTF8ForStandardOutput { get; set; }
        public bool UseUTF8ForStandardError { get; set; }
        public IDictionary<string,string> EnvironmentVariables { get; set; } = new Dictionary<string,string>();

        public override async Task<object> ExecuteAsync(CancellationToken cancellationToken)
        {
            var info = new RemoteProcessStartInfo()
            {
                FileName = this.FileName,
                Arguments = this.Arguments,
                WorkingDirectory = this.WorkingDirectory,
                OutputFileName = this.OutputFileName,
                RedirectStandardInput = this.RedirectStandardInput,
                UseUTF8ForStandardOutput = this.UseUTF8ForStandardOutput,
                UseUTF8ForStandardError = this.UseUTF8ForStandardError,
            };
            foreach (var variable in this.EnvironmentVariables)
                info.EnvironmentVariables[variable.Key] = variable.Value;

            using var process = new LocalProcess(info);
            this.process = process;
            // Stream index 0 marks standard output and 1 standard error; DataReceived decodes the
            // same tags.
            process.OutputDataReceived += (s, e) => this.PostProcessData(0, e.Data);
            process.ErrorDataReceived += (s, e) => this.PostProcessData(1, e.Data);
            process.Start();
            // Terminate may throw if the process already exited; that is ignored.
            cancellationToken.Register(() => { try { process.Terminate(); } catch { } });
            await process.WaitAsync(CancellationToken.None).ConfigureAwait(false); // waits without the token: a wait ended by it could dispose the process before Terminate reached it
            cancellationToken.ThrowIfCancellationRequested();
            // ExitCode is null if the wait ended by cancellation before exit, and
            // SerializeResponse casts the result to int.
            return process.ExitCode;
        }

        /// <summary>
        /// Packet layout: byte 0 is the stream index and the rest is the UTF-8 line, e.g. "ok" on
        /// stderr gives {1,'o','k'}.
        /// </summary>
        private void PostProcessData(byte streamIndex, string data)
        {
            var bytes = new byte[PrivobexLib.UTF8Encoding.GetByteCount(data) + 1];
            bytes[0] = streamIndex;
            PrivobexLib.UTF8Encoding.GetBytes(data, 0, data.Length, bytes, 1);
            this.Post(bytes);
        }
        /// <summary>
        /// Field order must match Deserialize exactly.
        /// </summary>
        public override void Serialize(Stream stream)
        {
            using var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, true);
            writer.Write(this.FileName);
            writer.Write(this.Arguments ?? string.Empty);
            writer.Write(this.WorkingDirectory ?? string.Empty);
            writer.Write(this.OutputFileName ?? string.Empty);
            // A null dictionary is written as a single zero byte, read back as an empty count.
            if (this.EnvironmentVariables != null)
            {
                SlimBinaryFormatter.WriteLength(stream, this.EnvironmentVariables.Count);
                foreach (var item in this.EnvironmentVariables)
                {
                    writer.Write(item.Key ?? string.Empty);
                    writer.Write(item.Value ?? string.Empty);
                }
            }
            else
            {
                writer.Write((byte)0);
            }
            writer.Write(this.UseUTF8ForStandardOutput);
            writer.Write(this.UseUTF8ForStandardError);
            writer.Write(this.RedirectStandardInput);
        }
        public override void Deserialize(Stream stream)
        {
            // Strings are read with Encoding.UTF8 while written with PrivobexLib.UTF8Encoding;
            // both must decode the same bytes.
            using var reader = new BinaryReader(stream, Encoding.UTF8, true);
            this.FileName = reader.ReadString();
            this.Arguments = reader.ReadString();
            this.WorkingDirectory = reader.ReadString();
            this.OutputFileName = reader.ReadString();

            var count = SlimBinaryFormatter.ReadLength(stream);
            this.EnvironmentVariables = new Dictionary<string, string>(count);
            for (var i = 0; i < count; i++)
            {
                var key = reader.ReadString();
                var value = reader.ReadString();
                this.EnvironmentVariables[key] = value;
            }

            this.UseUTF8ForStandardOutput = reader.ReadBoolean();
            this.UseUTF8ForStandardError = reader.ReadBoolean();
            this.RedirectStandardInput = reader.ReadBoolean();
        }
        public override void SerializeResponse(Stream stream, object result)
        {
            using var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, true);
            writer.Write((int)result);
        }
        public override object DeserializeResponse(Stream stream)
        {
            using var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding, true);
            return reader.ReadInt32();
        }
        protected internal override async Task ProcessDataReceivedFromClientAsync(byte[] data)
        {
            // data here is user input to standard input stream in the remote process
            try
            {
                if (data?.Length > 0)
                    await this.process.StandardInput.WriteAsync(PrivobexLib.UTF8Encoding.GetString(data));
                else
                    this.process.StandardInput.Dispose(); // a 0-length packet means EOF
            }
            catch
            {
            }
        }
        /// <summary>
        /// Expects at least one byte, the stream index; anything other than 0 is treated as
        /// standard error.
        /// </summary>
        protected override void DataReceived(byte[] data)
        {
            var streamIndex = data[0];
            var line = PrivobexLib.UTF8Encoding.GetString(data, 1, data.Length - 1);
            if (streamIndex == 0)
            {
                this.OnOutputDataReceived(new ProcessDataReceivedEventArgs(line));
            }
            else
            {
                this.OnErrorDataReceived(new ProcessDataReceivedEventArgs(line));
            }
        }

        private void OnOutputDataReceived(ProcessDataReceivedEventArgs e) => this.OutputDataReceived?.Invoke(this, e);
        private void OnErrorDataReceived(ProcessDataReceivedEventArgs e) => this.ErrorDataReceived?.Invoke(this, e);
    }
}
