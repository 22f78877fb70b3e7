// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>
    /// Thrown by operations, functions and the engine to fail the current statement; the executer logs
    /// the message as an error and unwinds to the nearest try/catch (or ends the run with Error status).
    /// </summary>
    [Serializable]
    public class ExecutionFailureException : Exception
    {
        public ExecutionFailureException()
            : base("Execution failed.")
        {
        }
        public ExecutionFailureException(string message)
            : base(message)
        {
        }
        public ExecutionFailureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        /// <summary>When false, the message has already been logged and is not logged again.</summary>
        public ExecutionFailureException(bool logMessage, string message)
            : base(message)
        {
            this.LogMessage = logMessage;
        }

        public bool LogMessage { get; } = true;
    }
}
