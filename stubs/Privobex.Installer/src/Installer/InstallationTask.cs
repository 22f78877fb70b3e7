// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Privobex.Diagnostics;
using Privobex.UPack;

namespace Privobex.Installer
{
    /// <summary>
    /// The work of an installer: <see cref="Install"/> or <see cref="Upgrade"/>, step by step. When a step fails,
    /// the steps run so far are rolled back, last first, and the error is raised.
    /// </summary>
    public abstract class InstallationTask
    {
        private readonly List<InstallationSubtask> started = new List<InstallationSubtask>();

        internal InstallationOptionsBase OptionsBase { get; set; }

        protected abstract void Install();
        protected virtual void Upgrade(UniversalPackageVersion oldVersion) => throw new NotSupportedException("This installer does not upgrade an installed version.");

        internal void Run()
        {
            try
            {
                if (this.OptionsBase.Upgrade)
                    this.Upgrade(this.OptionsBase.UpgradeFromVersion);
                else
                    this.Install();
            }
            catch
            {
                for (int i = this.started.Count - 1; i >= 0; i--)
                {
                    try { this.started[i].Undo(); }
                    catch (Exception ex) { this.LogWarning("Rollback failed: " + ex.Message); }
                }
                throw;
            }
        }

        protected void RunSubtask(InstallationSubtask subtask)
        {
            subtask.Task = this;
            this.started.Add(subtask);
            subtask.Run();
        }

        protected void LogDebug(string message) => this.Log(MessageLevel.Debug, message);
        protected void LogInformation(string message) => this.Log(MessageLevel.Information, message);
        protected void LogWarning(string message) => this.Log(MessageLevel.Warning, message);
        protected void LogError(string message) => this.Log(MessageLevel.Error, message);

        internal void Log(MessageLevel level, string message) => WriteLog(level, message);
        internal static void WriteLog(MessageLevel level, string message) => Console.WriteLine($"[{level}] {message}");
    }
}
