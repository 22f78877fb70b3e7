/*
 * Coordinates process restarts and the database import handshake with an optional supervising
 * process. A restart cancels a shared token so running work can stop, then exits with the
 * requested code; without a supervisor it exits at once. An import request writes a tagged line
 * with the file name to standard error and exits with the import code, and
 * TryExtractImportFileName reads such a line back.
 */
#pragma warning disable 1591

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.BuildMaster
{
    public static class RestartMan
    {

        /// <summary>
        /// "Import Database" process should return this as the exit code.
        /// </summary>
        public const int ImportDatabaseExitCode = 230681829;

        private const string ImportSignalId = "5DA1E8E4A0FD47A18284F314CB971E54";
        private const string RequestImportHeader = "[RequestImport" + ImportSignalId + "]";
        private const string RequestImportFooter = "[/RequestImport]";

        /// <summary>
        /// Read from the command line on every access. It is true for "run" together with
        /// "--mode=both" or with no "--mode=" argument, while "run --mode=web" gives false. Each
        /// argument must match exactly, with case.
        /// </summary>
        public static bool SingleProcessMode
        {
            get 
            {
                var argv = Environment.GetCommandLineArgs();
                return 
                    argv.Contains("run") &&
                    (argv.Contains("--mode=both") || !argv.Any(a => a.StartsWith("--mode=")));
            }
        }
        /// <summary>
        /// Evaluated once when the class is initialised; the prefix match ignores case.
        /// </summary>
        public static bool IsSupervisorAvailable { get; } = Environment.GetCommandLineArgs().Any(a => a.StartsWith("--supervisorPid=", StringComparison.OrdinalIgnoreCase));
        private readonly static CancellationTokenSource cancellationRequest = new CancellationTokenSource();

        public static CancellationToken RestartToken => cancellationRequest.Token;

        /// <summary>
        /// Stays 0 unless an import is requested, so a plain restart exits with 0.
        /// </summary>
        public static int RequestedExitCode { get; private set; }

        public static void RestartProcess()
        {
            if (!IsSupervisorAvailable)
            {
                Environment.Exit(RequestedExitCode);
                return;
            }

            cancellationRequest.Cancel();
            // The token is cancelled first so listeners can begin shutting down, and the process
            // is forced to exit five seconds later whatever they are doing. The method itself
            // returns at once.
            Task.Delay(5000).ContinueWith(t => { Environment.Exit(RequestedExitCode); });
        }
        public static void RestartProcessAndBeginImport(string fileName)
        {
            if (!IsSupervisorAvailable)
                throw new NotSupportedException();

            RequestedExitCode = ImportDatabaseExitCode;
            // ExitCode is set too, so a normal shutdown before the forced exit also reports the
            // import code.
            System.Environment.ExitCode = RequestedExitCode;
            Console.Error.WriteLine(RequestImportHeader + fileName + RequestImportFooter);
            
            RestartProcess();
        }
        public static bool TryExtractImportFileName(string s, [NotNullWhen(true)]out string fileName)
        {
            fileName = null;
            if (string.IsNullOrWhiteSpace(s))
                return false;

            if (s.StartsWith(RequestImportHeader) && s.EndsWith(RequestImportFooter))
            {
                // Takes the text between header and footer, so header + "db.xml" + footer gives
                // "db.xml". A line holding only the header and footer yields an empty name and
                // false.
                fileName = s.Substring(RequestImportHeader.Length, s.Length - RequestImportFooter.Length - RequestImportHeader.Length);
                return fileName.Length > 0;
            }
            
            return false;            
        }        
    }
}
