/*
 * Installs a service by running a process through the inherited RunProcessSubtask. Rollback reruns
 * the same process with an Uninstall argument. A helper escapes values placed inside double-quoted
 * command-line arguments.
 */
using System.Text;
using Privobex.Diagnostics;
using Privobex.Installer;
using Privobex.Installer.Subtasks;

namespace Privobex.BuildMaster.Setup.Subtasks
{
    internal sealed class InstallBuildMasterServiceSubtask : RunProcessSubtask
    {
        protected override void Rollback()
        {
            var oldArgs = this.Arguments;

            // Any failure of the uninstall run is swallowed, so the original arguments are still
            // restored afterwards.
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

        /// <summary>
        /// Escapes a value placed inside a double-quoted command-line argument.
        /// </summary>
        internal static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var result = new StringBuilder();
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // A quote gets its preceding backslashes doubled plus one escaping backslash, so
                // a\"b becomes a\\\"b.
                if (c == '"')
                    result.Append('\\', backslashes * 2 + 1);
                else
                    result.Append('\\', backslashes);

                result.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so the closing quote that follows stays unescaped,
            // so C:\dir\ becomes C:\dir\\.
            result.Append('\\', backslashes * 2);
            return result.ToString();
        }
    }
}
