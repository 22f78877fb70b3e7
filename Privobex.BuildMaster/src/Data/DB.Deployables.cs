using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// An application's deployables (the older release model's named parts), its own and those it imports.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.Deployables> Applications_GetDeployables(int? Application_Id) => Context.Default.Applications_GetDeployables(Application_Id).ToList();
        public static IList<Tables.DeployablesImported_Extended> Applications_GetImportedDeployables(int? Application_Id) => Context.Default.Applications_GetImportedDeployables(Application_Id).ToList();

        public sealed partial class Context
        {
            /// <summary>The application's own deployables (every application's when it is null), by name.</summary>
            public IEnumerable<Tables.Deployables> Applications_GetDeployables(int? Application_Id)
                => this.EnumerateTable<Tables.Deployables>("Applications_GetDeployables", [new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)]);

            /// <summary>The deployables of other applications that the application imports, by name.</summary>
            public IEnumerable<Tables.DeployablesImported_Extended> Applications_GetImportedDeployables(int? Application_Id)
                => this.EnumerateTable<Tables.DeployablesImported_Extended>("Applications_GetImportedDeployables", [new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)]);
        }
    }
}
