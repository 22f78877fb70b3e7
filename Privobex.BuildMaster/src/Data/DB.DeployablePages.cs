using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The deployable pages: a deployable created, renamed or purged, its dependencies replaced, other
    /// applications' deployables imported, and a new deployable added to the active releases.
    /// </summary>
    public static partial class DB
    {
        /// <summary>The id of the deployable created (no id given) or renamed.</summary>
        public static int Applications_CreateOrUpdateDeployable(int? Application_Id, string Deployable_Name, int? deployableId = null)
            => Context.Default.Applications_CreateOrUpdateDeployable(deployableId, Application_Id, Deployable_Name, null).Value;
        public static void Applications_PurgeDeployableData(int? Deployable_Id) => Context.Default.Applications_PurgeDeployableData(Deployable_Id);
        public static void Applications_SetDeployableDependencies(int? Deployable_Id, string DependsOn_Deployable_Ids_Csv) => Context.Default.Applications_SetDeployableDependencies(Deployable_Id, DependsOn_Deployable_Ids_Csv);
        public static void Applications_AddImportedDeployable(int? Deployable_Id, int? Application_Id) => Context.Default.Applications_AddImportedDeployable(Deployable_Id, Application_Id);
        public static void Applications_DeleteImportedDeployable(int? Deployable_Id, int? Application_Id) => Context.Default.Applications_DeleteImportedDeployable(Deployable_Id, Application_Id);
        public static void Releases_CreateOrUpdateReleaseDeployable(int? Application_Id, string Release_Number, int? Deployable_Id, int? Referenced_Application_Id, string Referenced_Release_Number)
            => Context.Default.Releases_CreateOrUpdateReleaseDeployable(Application_Id, Release_Number, Deployable_Id, Referenced_Application_Id, Referenced_Release_Number);

        public sealed partial class Context
        {
            public int? Applications_CreateOrUpdateDeployable(int? Deployable_Id, int? Application_Id, string Deployable_Name, string DeployableType_Code)
                => this.ExecuteScalar<int?>(
                    "Applications_CreateOrUpdateDeployable",
                    [
                        new("@Deployable_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Deployable_Id),
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new("@Deployable_Name", DbType.AnsiString, -1, ParameterDirection.Input, Deployable_Name),
                        new("@DeployableType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, DeployableType_Code)
                    ],
                    0
                );

            /// <summary>Deletes the deployable, the variables scoped to it, its imports, dependencies and release entries.</summary>
            public void Applications_PurgeDeployableData(int? Deployable_Id)
                => this.ExecuteNonQuery("Applications_PurgeDeployableData", [new("@Deployable_Id", DbType.Int32, -1, ParameterDirection.Input, Deployable_Id)]);

            /// <summary>Replaces the deployable's dependencies with the comma-separated deployable ids.</summary>
            public void Applications_SetDeployableDependencies(int? Deployable_Id, string DependsOn_Deployable_Ids_Csv)
                => this.ExecuteNonQuery(
                    "Applications_SetDeployableDependencies",
                    [
                        new("@Deployable_Id", DbType.Int32, -1, ParameterDirection.Input, Deployable_Id),
                        new("@DependsOn_Deployable_Ids_Csv", DbType.AnsiString, -1, ParameterDirection.Input, DependsOn_Deployable_Ids_Csv)
                    ]
                );

            /// <summary>Imports another application's deployable into the application.</summary>
            public void Applications_AddImportedDeployable(int? Deployable_Id, int? Application_Id)
                => this.ExecuteNonQuery(
                    "Applications_AddImportedDeployable",
                    [
                        new("@Deployable_Id", DbType.Int32, -1, ParameterDirection.Input, Deployable_Id),
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                    ]
                );

            /// <summary>Removes the application's import of the deployable; the deployable itself stays.</summary>
            public void Applications_DeleteImportedDeployable(int? Deployable_Id, int? Application_Id)
                => this.ExecuteNonQuery(
                    "Applications_DeleteImportedDeployable",
                    [
                        new("@Deployable_Id", DbType.Int32, -1, ParameterDirection.Input, Deployable_Id),
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                    ]
                );

            /// <summary>Adds the deployable to the application's release with the number, as Releases_AddReleaseDeployable does.</summary>
            public void Releases_CreateOrUpdateReleaseDeployable(int? Application_Id, string Release_Number, int? Deployable_Id, int? Referenced_Application_Id, string Referenced_Release_Number)
                => this.ExecuteNonQuery(
                    "Releases_CreateOrUpdateReleaseDeployable",
                    [
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new("@Release_Number", DbType.AnsiString, -1, ParameterDirection.Input, Release_Number),
                        new("@Deployable_Id", DbType.Int32, -1, ParameterDirection.Input, Deployable_Id),
                        new("@Referenced_Application_Id", DbType.Int32, -1, ParameterDirection.Input, Referenced_Application_Id),
                        new("@Referenced_Release_Number", DbType.AnsiString, -1, ParameterDirection.Input, Referenced_Release_Number)
                    ]
                );
        }
    }
}
