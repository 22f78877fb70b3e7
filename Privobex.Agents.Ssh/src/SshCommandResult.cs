using System.Collections.ObjectModel;

namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// Contains the result of an ssh command.
    /// </summary>
    internal sealed class SshCommandResult
    {
        /// <summary>
        /// The lists are wrapped, not copied, so the caller must not change them afterwards.
        /// </summary>
        internal SshCommandResult(int exitCode, List<string> output, List<string> error)
        {
            this.ExitCode = exitCode;
            this.Output = output.AsReadOnly();
            this.Error = error.AsReadOnly();
        }

        /// <summary>
        /// Gets the exit code from the command.
        /// </summary>
        public int ExitCode { get; }
        /// <summary>
        /// Gets the lines of command ouput.
        /// </summary>
        public ReadOnlyCollection<string> Output { get; }
        /// <summary>
        /// Gets the lines of command errors.
        /// </summary>
        public ReadOnlyCollection<string> Error { get; }
    }
}
