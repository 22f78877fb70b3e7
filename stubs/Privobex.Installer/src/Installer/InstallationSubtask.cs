// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Privobex.Diagnostics;

namespace Privobex.Installer
{
    /// <summary>One step of an installation; a task runs it, and undoes it if the installation fails later.</summary>
    public abstract class InstallationSubtask
    {
        internal InstallationTask Task { get; set; }

        public void Run() => this.Execute();

        protected abstract void Execute();
        /// <summary>Undoes the step; by default nothing is undone.</summary>
        protected virtual void Rollback()
        {
        }
        internal void Undo() => this.Rollback();

        protected void Log(MessageLevel level, string message)
        {
            if (this.Task != null)
                this.Task.Log(level, message);
            else
                InstallationTask.WriteLog(level, message);
        }
    }
}
