using Privobex.Diagnostics;
using Privobex.Installer;
using Privobex.Installer.Subtasks;

namespace Privobex.BuildMaster.Setup.Subtasks
{
    internal sealed class InstallBuildMasterServiceSubtask : RunProcessSubtask
    {
        /// <summary>
        /// Reruns the same process with "Uninstall" to undo the service install, then restores the
        /// original arguments so the subtask is unchanged.
        /// </summary>
        protected override void Rollback()
        {
            var oldArgs = this.Arguments;

            this.Arguments = "Uninstall";
            try
            {
                ((InstallationSubtask)this).Run();
            }
            catch
            {
            }

            this.Arguments = oldArgs;
        }
    }
}
