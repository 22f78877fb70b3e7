using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The deployables releases include, as the release pages and controls list them.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.ReleaseDeployables_Extended> Releases_GetReleaseDeployables(int? Application_Id, int? Release_Id = null)
            => Context.Default.Releases_GetReleaseDeployables(Application_Id, Release_Id).ToList();

        public sealed partial class Context
        {
            /// <summary>The deployables of the application's releases (or of every release), or of one release.</summary>
            public IEnumerable<Tables.ReleaseDeployables_Extended> Releases_GetReleaseDeployables(int? Application_Id, int? Release_Id = null)
                => this.EnumerateTable<Tables.ReleaseDeployables_Extended>(
                    "Releases_GetReleaseDeployables",
                    [
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id)
                    ]
                );
        }
    }
}
