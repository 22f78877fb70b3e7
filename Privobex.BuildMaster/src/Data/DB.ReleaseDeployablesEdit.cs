using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The release pages' deployables: the dependencies between an application's deployables, as the
    /// release deployables picker lists them, and the replacement of a release's deployables.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.DeployableDependencies> Applications_GetDeployableDependencies(int? Application_Id, int? Deployable_Id)
            => Context.Default.Applications_GetDeployableDependencies(Application_Id, Deployable_Id).ToList();

        public sealed partial class Context
        {
            /// <summary>The dependencies of the application's deployables (or of every deployable), or of one deployable.</summary>
            public IEnumerable<Tables.DeployableDependencies> Applications_GetDeployableDependencies(int? Application_Id, int? Deployable_Id)
                => this.EnumerateTable<Tables.DeployableDependencies>(
                    "Applications_GetDeployableDependencies",
                    [
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new("@Deployable_Id", DbType.Int32, -1, ParameterDirection.Input, Deployable_Id)
                    ]
                );

            /// <summary>Removes every deployable from the release.</summary>
            public void Releases_DeleteReleaseDeployables(int? Release_Id)
                => this.ExecuteNonQuery("Releases_DeleteReleaseDeployables", [new("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id)]);

            /// <summary>Adds the deployable to the release, included, or referenced at a release number of an application.</summary>
            public void Releases_AddReleaseDeployable(int? Release_Id, int? Deployable_Id, int? Referenced_Application_Id, string Referenced_Release_Number)
                => this.ExecuteNonQuery(
                    "Releases_AddReleaseDeployable",
                    [
                        new("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id),
                        new("@Deployable_Id", DbType.Int32, -1, ParameterDirection.Input, Deployable_Id),
                        new("@Referenced_Application_Id", DbType.Int32, -1, ParameterDirection.Input, Referenced_Application_Id),
                        new("@Referenced_Release_Number", DbType.AnsiString, -1, ParameterDirection.Input, Referenced_Release_Number)
                    ]
                );
        }
    }
}
