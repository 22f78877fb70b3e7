// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>
    /// Installs a SQL Server Express instance, quietly, from the setup program in the installer's payload
    /// (SqlExpress\setup.exe); no download source is known here.
    /// </summary>
    public sealed class DownloadAndInstallSqlExpressSubtask : InstallationSubtask
    {
        public string InstanceName { get; set; }

        protected override void Execute()
        {
            var setup = Path.GetFullPath(Path.Combine("SqlExpress", "setup.exe"));
            if (!File.Exists(setup))
                throw new FileNotFoundException("SQL Server Express setup is not in the installer's payload.", setup);
            this.Log(MessageLevel.Information, $"Installing SQL Server Express instance {this.InstanceName}...");
            new RunProcessSubtask
            {
                FileName = setup,
                Arguments = $"/Q /IACCEPTSQLSERVERLICENSETERMS /ACTION=Install /FEATURES=SQLEngine /INSTANCENAME={this.InstanceName} /SQLSYSADMINACCOUNTS=\"BUILTIN\\Administrators\"",
                Task = this.Task
            }.Run();
        }
    }
}
