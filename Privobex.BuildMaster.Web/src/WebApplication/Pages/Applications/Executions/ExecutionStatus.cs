/*
 * Gathers live status for a running execution: the execution service's current operation and
 * percent complete, plus log entries newer than a client-held token. The log is read from either a
 * scoped or a legacy log table, and the token records which one plus the last sequence position
 * seen. Callers pass the token back on each poll, so each response returns only entries after the
 * previous one. When the mode is not yet known, it is taken from the pipeline stage target's plan
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions
{
    /// <summary>
    /// Immutable result of one status poll; status fields are null when the service call failed or
    /// returned nothing.
    /// </summary>
    internal sealed class ExecutionStatus
    {
        private ExecutionStatus(
            ActiveExecutionStatus status,
            List<ExecutionLogEntry> log,
            ExecutionLogToken token,
            bool serviceError)
        {
            this.CurrentOperation = status?.CurrentOperation;
            this.PercentComplete = status?.OverallPercentComplete;
            // The list is wrapped read-only, so callers cannot change the returned log.
            this.Log = log.AsReadOnly();
            this.NextLogEntryToken = token;
            this.ServiceError = serviceError;
        }

        public OperationStatus CurrentOperation { get; }
        public int? PercentComplete { get; }
        public IReadOnlyList<ExecutionLogEntry> Log { get; }
        public ExecutionLogToken NextLogEntryToken { get; }
        public bool ServiceError { get; }

        /// <summary>
        /// Started before the synchronous service call so the database read overlaps it.
        /// </summary>
        public static async Task<ExecutionStatus> GetStatusAsync(int executionId, ExecutionLogToken token, bool includeDebug)
        {
            ActiveExecutionStatus status = null;
            bool serviceError = false;

            var getLogsTask = GetLogsAsync(executionId, token, includeDebug);

            try
            {
                // Any exception from the service is swallowed and reported through ServiceError,
                // leaving status null; errors from the log query are not caught and surface at the
                // await.
                status = ServiceUtil.GetExecutionStatus(executionId);
            }
            catch
            {
                serviceError = true;
            }

            var log = await getLogsTask.ConfigureAwait(false);

            return new ExecutionStatus(status, log.Item1, log.Item2, serviceError);
        }

        /// <summary>
        /// Returns the new entries together with the advanced token; the token is a struct, so
        /// changes here reach the caller only through the returned tuple.
        /// </summary>
        private static async Task<Tuple<List<ExecutionLogEntry>, ExecutionLogToken>> GetLogsAsync(int executionId, ExecutionLogToken token, bool includeDebug)
        {
            using (var db = new DB.Context())
            {
                // A token without a mode is resolved once here, starting at sequence 0 for the
                // chosen mode.
                if (token.mode == ExecutionLogToken.Mode.Unknown)
                {
                    token = await GetInitialTokenAsync(db, executionId).ConfigureAwait(false);
                }

                var includeDebugYn = (YNIndicator)includeDebug;

                List<ExecutionLogEntry> result;

                if (token.mode == ExecutionLogToken.Mode.Scoped)
                {
                    var result1 = await db.Executions_GetPartialExecutionLogAsync(
                        executionId,
                        (int?)token.seq1,
                        includeDebugYn
                    ).ConfigureAwait(false);

                    result = new List<ExecutionLogEntry>(result1.Count);

                    // Starting from the incoming position means an empty result leaves the token
                    // unchanged, so the next poll asks for the same point again.
                    int sequence1 = token.seq1;

                    // Entries are sorted ascending, so after the loop sequence1 holds the highest
                    // sequence returned.
                    foreach (var scopedLogEntry in result1.OrderBy(e => e.LogEntry_Sequence))
                    {
                        sequence1 = scopedLogEntry.LogEntry_Sequence;
                        result.Add(
                            new ExecutionLogEntry(
                                (MessageLevel)scopedLogEntry.LogEntry_Level,
                                PrivobexLib.UTF8Encoding.GetString(scopedLogEntry.LogEntry_Text)
                            )
                        );
                    }

                    token.seq1 = sequence1;
                }
                else
                {
                    var result2 = await db.LegacyExecutions_GetPartialExecutionLogAsync(
                        executionId,
                        (int?)token.seq1,
                        (int?)token.seq2,
                        includeDebugYn
                    ).ConfigureAwait(false);

                    result = new List<ExecutionLogEntry>(result2.Count);

                    int sequence1 = token.seq1;
                    int sequence2 = token.seq2;

                    // Legacy positions are two-part: action id first, then entry sequence, so the
                    // last entry gives the pair, e.g. entries (3,7) then (4,1) leave the token at
                    // "L4,1".
                    foreach (var logEntry in result2.OrderBy(e => e.BuildExecution_ActionGroupAction_Id).ThenBy(e => e.LogEntry_Sequence))
                    {
                        sequence1 = logEntry.BuildExecution_ActionGroupAction_Id;
                        sequence2 = logEntry.LogEntry_Sequence;
                        result.Add(
                            new ExecutionLogEntry(
                                (MessageLevel)logEntry.LogEntry_Level,
                                logEntry.LogEntry_Text
                            )
                        );
                    }

                    token.seq1 = sequence1;
                    token.seq2 = sequence2;
                }

                return Tuple.Create(result, token);
            }
        }

        /// <summary>
        /// Decides which log table applies by reading the execution's pipeline configuration and
        /// locating its stage and target.
        /// </summary>
        private static async Task<ExecutionLogToken> GetInitialTokenAsync(DB.Context db, int executionId)
        {
            var exec = await db.Builds_GetBuildExecutionAsync(executionId).ConfigureAwait(false);
            // With no build execution row there is nothing legacy to read, so the scoped log is
            // assumed.
            if (exec == null)
                return new ExecutionLogToken { mode = ExecutionLogToken.Mode.Scoped };

            if (!exec.Pipeline_Id.HasValue)
                throw new InvalidOperationException("Release does not have a pipeline.");

            var pipelineRow = await db.Pipelines_GetPipelineAsync(exec.Pipeline_Id).ConfigureAwait(false);
            var pipelineStage = ((Pipeline)Persistence.DeserializeFromPersistedObjectXml(pipelineRow.Pipeline_Configuration))
                .Stages
                .TryGetStage(exec.PipelineStage_Name);

            if (pipelineStage == null)
                throw new InvalidOperationException("Invalid pipeline stage.");

            // Target names are matched to the execution's target name case-insensitively.
            var target = pipelineStage.Targets.FirstOrDefault(t => string.Equals(t.EnvironmentName, exec.PipelineStageTarget_Name, StringComparison.OrdinalIgnoreCase));
            if (target == null)
                throw new InvalidOperationException("Invalid pipeline stage target.");

            // Only a plan name starting with "LEGACY::" (any case) selects the legacy log; a null
            // or other plan name selects scoped.
            return new ExecutionLogToken
            {
                mode = target.PlanName?.StartsWith("LEGACY::", StringComparison.OrdinalIgnoreCase) == true
                    ? ExecutionLogToken.Mode.Legacy
                    : ExecutionLogToken.Mode.Scoped
            };
        }
    }

    /// <summary>
    /// Round-trips to the client as a string via Parse and ToString; the default value has mode
    /// Unknown and both sequences 0.
    /// </summary>
    internal struct ExecutionLogToken
    {
        internal int seq1;
        internal int seq2;
        internal Mode mode;

        /// <summary>
        /// Accepts "L&lt;seq1&gt;,&lt;seq2&gt;" and "S&lt;seq1&gt;", e.g. "L12,34" is legacy 12/34
        /// and "S57" is scoped 57; empty text, a wrong part count or another first letter give the
        /// default Unknown token, while non-numeric parts make int.Parse throw.
        /// </summary>
        public static ExecutionLogToken Parse(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return new ExecutionLogToken();

            if (s[0] == 'L')
            {
                var seqs = s.Substring(1).Split(',');
                if (seqs.Length != 2)
                    return new ExecutionLogToken();

                return new ExecutionLogToken
                {
                    seq1 = int.Parse(seqs[0]),
                    seq2 = int.Parse(seqs[1]),
                    mode = Mode.Legacy
                };
            }
            else if (s[0] == 'S')
            {
                return new ExecutionLogToken
                {
                    seq1 = int.Parse(s.Substring(1)),
                    mode = Mode.Scoped
                };
            }
            else
            {
                return new ExecutionLogToken();
            }
        }

        /// <summary>
        /// "U" is not recognised by Parse as a mode letter, so an unknown token parses back to the
        /// default unknown token.
        /// </summary>
        public override string ToString()
        {
            if (mode == Mode.Legacy)
                return $"L{seq1},{seq2}";
            else if (mode == Mode.Scoped)
                return $"S{seq1}";
            else
                return "U";
        }

        internal enum Mode
        {
            /// <summary>
            /// First member, so it is the value of a default-initialised token.
            /// </summary>
            Unknown,
            Legacy,
            Scoped
        }
    }

    /// <summary>
    /// One log line as sent to the client: its level and its decoded text.
    /// </summary>
    internal sealed class ExecutionLogEntry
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
