/*
 * Clones an application by exporting it to a temporary package file and importing that package
 * under a new name. ExecuteAsync first requires a new name that no cached application already
 * uses. It then runs an export execution into the temp directory and checks that the expected
 * package file exists. Finally it runs an import execution with Clone set, passing on the creating
 * user and raft. The finally block removes the temp file whether the steps succeed, return early
 * or throw.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.Diagnostics;
using Privobex.Extensibility;
using Privobex.Extensibility.UserDirectories;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.ManualExecutions
{
    public sealed class CloneApplicationExecution : GeneralExecution, IApplicationGeneralExecution
    {
        [Persistent]
        public int ApplicationId { get; set; }
        [Persistent]
        public string NewApplicationName { get; set; }
        [Persistent]
        public string RaftName { get; set; }
        [Persistent]
        public string CreatedByUserName { get; set; }
        [Persistent]
        public string CreatedByUserEmail { get; set; }

        /// <summary>
        /// The getter uses "SYSTEM" for both name fields and a fixed default address when the
        /// stored values are null. The setter stores the principal's DisplayName, falling back to
        /// Name, and a null value clears both stored fields.
        /// </summary>
        public IUserDirectoryUser CreatedByUser
        {
            get => new BasicUserInfo(this.CreatedByUserName ?? "SYSTEM", this.CreatedByUserName ?? "SYSTEM", this.CreatedByUserEmail ?? "none@example.com");
            set
            {
                this.CreatedByUserName = ((IUserDirectoryPrincipal)value)?.DisplayName ?? ((IUserDirectoryPrincipal)value)?.Name;
                this.CreatedByUserEmail = value?.EmailAddress;
            }
        }

        public override async Task ExecuteAsync(IGeneralExecutionContext context)
        {
            if (string.IsNullOrEmpty(this.NewApplicationName))
            {
                context.Log.LogError("An application name is required to clone the application.");
                return;
            }
            if (ApplicationCache.GetApplication(this.NewApplicationName) is not null)
            {
                context.Log.LogError("An application named \"" + this.NewApplicationName + "\" already exists.");
                return;
            }
            // The GUID in "N" format has no hyphens. The path joins it with the same 0.0.0 version
            // given to the export below, so the existence check looks for exactly that file.
            // Changing PackageVersion means changing this suffix too.
            string packageName = Guid.NewGuid().ToString("N");
            string packagePath = Path.Combine(Path.GetTempPath(), packageName + "-0.0.0.upack");
            try
            {
                var export = new ExportApplicationExecution
                {
                    ApplicationIds = new[] { this.ApplicationId },
                    OutputDirectory = Path.GetTempPath(),
                    PackageName = packageName,
                    PackageVersion = "0.0.0"
                };
                await export.ExecuteAsync(context);
                // A failed export is detected only by the missing file here, and the finally block
                // still runs.
                if (!File.Exists(packagePath))
                {
                    context.Log.LogError("Clone failed.");
                    return;
                }
                var import = new ImportApplicationExecution
                {
                    FileName = packagePath,
                    ApplicationName = this.NewApplicationName,
                    Clone = true,
                    CreatedByUser = this.CreatedByUser,
                    RaftName = this.RaftName
                };
                await import.ExecuteAsync(context);
            }
            finally
            {
                // File.Delete does not throw when the file is absent, so this also runs cleanly
                // after an export that wrote nothing.
                File.Delete(packagePath);
            }
        }
    }
}
