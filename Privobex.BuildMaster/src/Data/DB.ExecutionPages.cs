using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public sealed partial class Context
        {
            /// <summary>
            /// Executions_GetLogEntries as the execution pages call it: the debug entries are
            /// included only when the viewer may see them.
            /// </summary>
            public IEnumerable<Tables.ScopedExecutionLogEntries> Executions_GetLogEntries(int executionId, int? scopeSequence = null, int? highestLevel = null, bool canViewDebugLogs = false)
            {
                return this.Executions_GetLogEntries((int?)executionId, scopeSequence, highestLevel, (YNIndicator?)canViewDebugLogs);
            }

            public Task<IList<Tables.ScopedExecutionLogEntries>> Executions_GetLogEntriesAsync(int executionId, int? scopeSequence = null, int? highestLevel = null, bool canViewDebugLogs = false)
            {
                return this.Executions_GetLogEntriesAsync((int?)executionId, scopeSequence, highestLevel, (YNIndicator?)canViewDebugLogs);
            }
        }
    }
}
