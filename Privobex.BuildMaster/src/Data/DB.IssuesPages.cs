using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Issue sources, as the issues pages list them.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.IssueSources_Extended> IssueSources_GetIssueSources(int? Application_Id = null) => Context.Default.IssueSources_GetIssueSources(Application_Id).ToList();
        public static Tables.IssueSources_Extended IssueSources_GetIssueSource(int? IssueSource_Id) => Context.Default.IssueSources_GetIssueSource(IssueSource_Id);
        public static int? IssueSources_CreateOrUpdateIssueSource(string IssueSource_Name, int? Application_Id, int? ApplicationGroup_Id, string IssueSource_Configuration, int? IssueSource_Id)
            => Context.Default.IssueSources_CreateOrUpdateIssueSource(IssueSource_Name, Application_Id, ApplicationGroup_Id, IssueSource_Configuration, IssueSource_Id);
        public static void IssueSources_DeleteIssueSource(int? IssueSource_Id) => Context.Default.IssueSources_DeleteIssueSource(IssueSource_Id);

        public sealed partial class Context
        {
            /// <summary>The issue sources of the application, or all of them when it is null.</summary>
            public IEnumerable<Tables.IssueSources_Extended> IssueSources_GetIssueSources(int? Application_Id = null)
                => this.EnumerateTable<Tables.IssueSources_Extended>("IssueSources_GetIssueSources", [new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)]);

            /// <summary>The issue source, or null when there is none with that id.</summary>
            public Tables.IssueSources_Extended IssueSources_GetIssueSource(int? IssueSource_Id)
                => this.ExecuteRow<Tables.IssueSources_Extended>("IssueSources_GetIssueSource", [new("@IssueSource_Id", DbType.Int32, -1, ParameterDirection.Input, IssueSource_Id)]);

            /// <summary>Creates the issue source (no id given) or updates it; returns its id.</summary>
            public int? IssueSources_CreateOrUpdateIssueSource(string IssueSource_Name, int? Application_Id, int? ApplicationGroup_Id, string IssueSource_Configuration, int? IssueSource_Id)
            {
                var args = new GenericDbParameter[]
                {
                    new("@IssueSource_Name", DbType.String, -1, ParameterDirection.Input, IssueSource_Name),
                    new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, ApplicationGroup_Id),
                    new("@IssueSource_Configuration", DbType.Xml, -1, ParameterDirection.Input, IssueSource_Configuration),
                    new("@IssueSource_Id", DbType.Int32, -1, ParameterDirection.InputOutput, IssueSource_Id)
                };
                this.ExecuteNonQuery("IssueSources_CreateOrUpdateIssueSource", args);
                return (int?)args[4].Value;
            }

            public void IssueSources_DeleteIssueSource(int? IssueSource_Id)
                => this.ExecuteNonQuery("IssueSources_DeleteIssueSource", [new("@IssueSource_Id", DbType.Int32, -1, ParameterDirection.Input, IssueSource_Id)]);
        }
    }
}
