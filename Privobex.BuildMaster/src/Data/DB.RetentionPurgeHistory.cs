using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The retention policies' purge history, as the administration's purge history pages read it.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.RetentionPoliciesPurgeHistory> RetentionPolicies_GetPurgeHistory() => Context.Default.RetentionPolicies_GetPurgeHistory().ToList();
        public static Tables.RetentionPoliciesPurgeHistory RetentionPolicies_GetPurgeLog(int RetentionPoliciesPurgeHistoryEntry_Id) => Context.Default.RetentionPolicies_GetPurgeLog(RetentionPoliciesPurgeHistoryEntry_Id);

        public sealed partial class Context
        {
            /// <summary>Each retention policy execution, the latest first.</summary>
            public IEnumerable<Tables.RetentionPoliciesPurgeHistory> RetentionPolicies_GetPurgeHistory()
                => this.EnumerateTable<Tables.RetentionPoliciesPurgeHistory>("RetentionPolicies_GetPurgeHistory", []);

            /// <summary>The retention policy execution with the id, or null.</summary>
            public Tables.RetentionPoliciesPurgeHistory RetentionPolicies_GetPurgeLog(int RetentionPoliciesPurgeHistoryEntry_Id)
                => this.ExecuteRow<Tables.RetentionPoliciesPurgeHistory>("RetentionPolicies_GetPurgeLog", [new("@RetentionPoliciesPurgeHistoryEntry_Id", DbType.Int32, 0, ParameterDirection.Input, RetentionPoliciesPurgeHistoryEntry_Id)]);
        }
    }
}
