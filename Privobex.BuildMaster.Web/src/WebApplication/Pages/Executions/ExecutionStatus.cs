/*
 * Gathers one polling snapshot of a running execution: the service's current operation and percent
 * complete, plus the log entries after a caller-supplied token and a new token to resume from.
 * GetStatusAsync starts the log query before calling the service, so the two overlap. A failed
 * service call is recorded in ServiceError instead of failing the request. An Unknown token is
 * first resolved from the execution's plan name into a legacy or scoped cursor, which chooses the
 * log query and its ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Pipelines;
using Privobex.Diagnostics;
using Privobex.Serialization;
using static Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Executions
{
    internal sealed class ExecutionStatus
    {
        private ExecutionStatus(ActiveExecutionStatus status, List<ExecutionLogEntry> log, ExecutionLogToken token, bool serviceError)
        {
            // A null status, as after a service error, leaves CurrentOperation and PercentComplete
            // null.
            this.CurrentOperation = status?.CurrentOperation;
            this.PercentComplete = status?.OverallPercentComplete;
            this.Log = log.AsReadOnly();
            this.NextLogEntryToken = token;
            this.ServiceError = serviceError;
        }

        public OperationStatus CurrentOperation { get; }
        public int? PercentComplete { get; }
        public IReadOnlyList<ExecutionLogEntry> Log { get; }
        public ExecutionLogToken NextLogEntryToken { get; }
        public bool ServiceError { get; }

        public static async Task<ExecutionStatus> GetStatusAsync(int executionId, ExecutionLogToken token, bool includeDebug, Context db)
        {
            ActiveExecutionStatus status = null;
            bool serviceError = false;
            // The log query starts before the service call and is awaited afterwards so the two
            // overlap. Exceptions from the log query are not caught and surface at the await.
            var logTask = GetLogsAsync(executionId, token, includeDebug, db);

            try
            {
                status = ServiceUtil.GetExecutionStatus(executionId);
            }
            catch
            {
                // Any exception from the service is swallowed and only flagged, so the log part
                // still returns.
                serviceError = true;
            }

            var (log, newToken) = await logTask.ConfigureAwait(false);

            return new ExecutionStatus(status, log, newToken, serviceError);
        }

        private static async Task<(List<ExecutionLogEntry>, ExecutionLogToken)> GetLogsAsync(int executionId, ExecutionLogToken token, bool includeDebug, Context db)
        {
            if (token.mode == ExecutionLogToken.Mode.Unknown)
            {
                token = await GetInitialTokenAsync(db, executionId).ConfigureAwait(false);
            }

            if (token.mode == ExecutionLogToken.Mode.Scoped)
            {
                var rawLog = await db.Executions_GetPartialExecutionLogAsync(executionId, token.seq1, includeDebug).ConfigureAwait(false);

                var log = new List<ExecutionLogEntry>(rawLog.Count);
                int seq = token.seq1;

                // Entries are ordered by sequence so the last one read sets the next token. With
                // no new entries the token keeps its old seq1, and seq2 passes through untouched.
                // Text is stored as UTF-8 bytes.
                foreach (var item in rawLog.OrderBy(e => e.LogEntry_Sequence))
                {
                    seq = item.LogEntry_Sequence;
                    log.Add(new ExecutionLogEntry((MessageLevel)item.LogEntry_Level, PrivobexLib.UTF8Encoding.GetString(item.LogEntry_Text)));
                }

                token = new ExecutionLogToken(token.mode, seq, token.seq2);

                return (log, token);
            }
            else
            {
                var rawLog = await db.LegacyExecutions_GetPartialExecutionLogAsync(executionId, token.seq1, token.seq2, includeDebug).ConfigureAwait(false);

                var log = new List<ExecutionLogEntry>(rawLog.Count);
                int seq1 = token.seq1;
                int seq2 = token.seq2;

                // Legacy entries are ordered by action group action id, then by sequence, and the
                // last pair becomes the token. For example, from L3,5, rows (3,6) and (4,1)
                // produce L4,1.
                foreach (var item in rawLog.OrderBy(e => e.BuildExecution_ActionGroupAction_Id).ThenBy(e => e.LogEntry_Sequence))
                {
                    seq1 = item.BuildExecution_ActionGroupAction_Id;
                    seq2 = item.LogEntry_Sequence;
                    log.Add(new ExecutionLogEntry((MessageLevel)item.LogEntry_Level, item.LogEntry_Text));
                }

                token = new ExecutionLogToken(token.mode, seq1, seq2);
                return (log, token);
            }
        }

        private static async Task<ExecutionLogToken> GetInitialTokenAsync(Context db, int executionId)
        {
            var exec = await db.Builds_GetBuildExecutionAsync(executionId).ConfigureAwait(false);
            // An id that matches no build execution falls back to scoped logging from zero.
            if (exec == null)
            {
                return new ExecutionLogToken(ExecutionLogToken.Mode.Scoped, 0, 0);
            }

            if (exec.Pipeline_Id == null)
            {
                throw new InvalidOperationException("Release does not have a pipeline.");
            }

            // The pipeline configuration is deserialized only to check that the execution's stage
            // exists. A missing pipeline or stage throws instead of producing a token.
            var pipeline = (Pipeline)Persistence.DeserializeFromPersistedObjectXml((await db.Pipelines_GetPipelineAsync(exec.Pipeline_Id).ConfigureAwait(false)).Pipeline_Configuration);
            if (pipeline.Stages.TryGetStage(exec.PipelineStage_Name) == null)
            {
                throw new InvalidOperationException("Invalid pipeline stage.");
            }

            // A plan name beginning with "LEGACY::", in any letter case, selects the legacy
            // cursor, and any other name selects scoped; both start at zero.
            return new ExecutionLogToken(exec.Plan_Name?.StartsWith("LEGACY::", StringComparison.OrdinalIgnoreCase) == true ? ExecutionLogToken.Mode.Legacy : ExecutionLogToken.Mode.Scoped);
        }
    }
}
