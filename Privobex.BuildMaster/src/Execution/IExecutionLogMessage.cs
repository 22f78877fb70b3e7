/*
 * One log message with its level, text, time and sequence number.
 */
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Execution;

public interface IExecutionLogMessage
{
    MessageLevel Level { get; }
    string Message { get; }
    DateTime DateTime { get; }
    int Sequence { get; }
}
