using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Issue sources, as the service's issue source execution reads them and records each pull.
    /// </summary>
    public static partial class DB
    {
        public static Task<Tables.IssueSources_Extended> IssueSources_GetIssueSourceAsync(int? IssueSource_Id) => Context.Default.IssueSources_GetIssueSourceAsync(IssueSource_Id);
        public static Task<IList<Tables.IssueSources_Extended>> IssueSources_GetIssueSourcesAsync(int? Application_Id) => Context.Default.IssueSources_GetIssueSourcesAsync(Application_Id);
        public static Task IssueSources_UpdateLastPullAsync(int? IssueSource_Id, DateTime? Last_Pull_Date, int? LastPull_Execution_Id, string LastPull_Error_Text)
            => Context.Default.IssueSources_UpdateLastPullAsync(IssueSource_Id, Last_Pull_Date, LastPull_Execution_Id, LastPull_Error_Text);

        public sealed partial class Context
        {
            /// <summary>The issue source, or null when there is none with that id.</summary>
            public Task<Tables.IssueSources_Extended> IssueSources_GetIssueSourceAsync(int? IssueSource_Id)
                => this.ExecuteRowAsync<Tables.IssueSources_Extended>("IssueSources_GetIssueSource", [new("@IssueSource_Id", DbType.Int32, -1, ParameterDirection.Input, IssueSource_Id)]);

            /// <summary>The issue sources of the application, or all of them when it is null.</summary>
            public Task<IList<Tables.IssueSources_Extended>> IssueSources_GetIssueSourcesAsync(int? Application_Id)
                => this.ExecuteTableAsync<Tables.IssueSources_Extended>("IssueSources_GetIssueSources", [new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)]);

            public Task IssueSources_UpdateLastPullAsync(int? IssueSource_Id, DateTime? Last_Pull_Date, int? LastPull_Execution_Id, string LastPull_Error_Text)
                => this.ExecuteNonQueryAsync(
                    "IssueSources_UpdateLastPull",
                    [
                        new("@IssueSource_Id", DbType.Int32, -1, ParameterDirection.Input, IssueSource_Id),
                        new("@Last_Pull_Date", DbType.DateTime, -1, ParameterDirection.Input, Last_Pull_Date),
                        new("@LastPull_Execution_Id", DbType.Int32, -1, ParameterDirection.Input, LastPull_Execution_Id),
                        new("@LastPull_Error_Text", DbType.String, -1, ParameterDirection.Input, LastPull_Error_Text)
                    ]
                );
        }
    }
}
