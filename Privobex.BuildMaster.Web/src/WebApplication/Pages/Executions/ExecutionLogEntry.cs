/*
 * Immutable pair of a log message and its severity level, one line of an execution log.
 */
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Executions
{
    internal readonly struct ExecutionLogEntry
    {
        public ExecutionLogEntry(MessageLevel level, string message)
        {
            this.Level = level;
            this.Message = message;
        }

        public MessageLevel Level { get; }
        public string Message { get; }
    }
}
