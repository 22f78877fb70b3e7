using System;

namespace Privobex.BuildMaster.Extensibility.Agents.Soap
{
    /// <summary>
    /// The answer to a <see cref="SoapAgentCommand"/>: its return value, or the exception it threw.
    /// </summary>
    [Serializable]
    public sealed class CommandResult
    {
        public CommandResult()
        {
        }
        public CommandResult(Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException("ex");

            this.ExceptionType = ex.GetType().FullName;
            this.ExceptionMessage = ex.Message;
        }

        /// <summary>
        /// The return value as base64 persisted-object XML; null when the command returned null or failed.
        /// </summary>
        public string Result { get; set; }
        /// <summary>
        /// The full name of the exception's type when the command failed.
        /// </summary>
        public string ExceptionType { get; set; }
        /// <summary>
        /// The exception's message when the command failed.
        /// </summary>
        public string ExceptionMessage { get; set; }
    }
}
