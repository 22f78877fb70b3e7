/*
 * Turns log messages into ScopedExecutionLogEntry records and passes them as one batch to the
 * database context, tagged with an execution ID and a scope sequence. The synchronous path numbers
 * the messages itself and stamps them with the current time. The async path keeps each message's
 * own sequence and timestamp and passes 0 as the start sequence. In both paths, message text is
 * stored as UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Execution
{
    public static class BatchLogger
    {
        /// <summary>
        /// Sequence numbers start again at 1 on each call and follow enumeration order, so three
        /// messages get 1, 2 and 3. startSequence is passed through unchanged and is null by
        /// default.
        /// </summary>
        public static void WriteLogMessages(Context db, int executionId, int scopeSequence, IEnumerable<IMessage> messages, int? startSequence = null)
        {
            db.Executions_AddLogEntries(
                executionId,
                scopeSequence,
                messages.Select((m, i) => GetSqlDataRecord(i + 1, m)),
                startSequence
            );
        }
        public static Task WriteLogMessagesAsync(Context db, int executionId, int scopeSequence, IEnumerable<IExecutionLogMessage> messages)
        {
            return db.Executions_AddLogEntriesAsync(
                executionId,
                scopeSequence,
                messages.Select<IExecutionLogMessage, ScopedExecutionLogEntry>(GetSqlDataRecord),
                0
            );
        }

        /// <summary>
        /// Every record built here gets the UTC time at which it is built, not the time the message
        /// was raised.
        /// </summary>
        private static ScopedExecutionLogEntry GetSqlDataRecord(int sequence, IMessage message) => new ScopedExecutionLogEntry
        {
            LogEntry_Sequence = sequence,
            LogEntry_Level = (int)message.Level,
            LogEntry_Text = PrivobexLib.UTF8Encoding.GetBytes(message.Message),
            LogEntry_Date = DateTime.UtcNow
        };
        /// <summary>
        /// Keeps the sequence and timestamp the message already carries.
        /// </summary>
        private static ScopedExecutionLogEntry GetSqlDataRecord(IExecutionLogMessage message) => new ScopedExecutionLogEntry
        {
            LogEntry_Sequence = message.Sequence,
            LogEntry_Level = (int)message.Level,
            LogEntry_Text = PrivobexLib.UTF8Encoding.GetBytes(message.Message),
            LogEntry_Date = message.DateTime
        };
    }
}
