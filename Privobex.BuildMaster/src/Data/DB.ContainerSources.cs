using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Container sources (a registry URL and the credentials to reach it), as the container source
    /// pages read and write them.
    /// </summary>
    public static partial class DB
    {
        public static Tables.ContainerSources ContainerSources_GetContainerSource(int? ContainerSource_Id, string ContainerSource_Name) => Context.Default.ContainerSources_GetContainerSource(ContainerSource_Id, ContainerSource_Name);
        public static int? ContainerSources_CreateOrUpdateContainerSource(string Registry_Url, string ContainerSource_Name, string Credential_Name, int? ContainerSource_Id) => Context.Default.ContainerSources_CreateOrUpdateContainerSource(Registry_Url, ContainerSource_Name, Credential_Name, ContainerSource_Id);
        public static void ContainerSources_DeleteContainerSource(int? ContainerSource_Id) => Context.Default.ContainerSources_DeleteContainerSource(ContainerSource_Id);

        public sealed partial class Context
        {
            public IEnumerable<Tables.ContainerSources> ContainerSources_GetContainerSources()
                => this.EnumerateTable<Tables.ContainerSources>("ContainerSources_GetContainerSources", []);

            /// <summary>The source with the id (or, for a null id, with the name), or null.</summary>
            public Tables.ContainerSources ContainerSources_GetContainerSource(int? ContainerSource_Id, string ContainerSource_Name)
                => this.ExecuteRow<Tables.ContainerSources>("ContainerSources_GetContainerSource", [IdArg("@ContainerSource_Id", ContainerSource_Id), new("@ContainerSource_Name", DbType.String, 50, ParameterDirection.Input, ContainerSource_Name)]);

            /// <summary>Creates the source for a null id, else updates it; returns its id. An empty credential name means none.</summary>
            public int? ContainerSources_CreateOrUpdateContainerSource(string Registry_Url, string ContainerSource_Name, string Credential_Name, int? ContainerSource_Id)
                => this.ExecuteScalar<int?>("ContainerSources_CreateOrUpdateContainerSource",
                    [
                        new("@Registry_Url", DbType.String, 255, ParameterDirection.Input, Registry_Url),
                        new("@ContainerSource_Name", DbType.String, 50, ParameterDirection.Input, ContainerSource_Name),
                        new("@Credential_Name", DbType.String, 255, ParameterDirection.Input, Credential_Name),
                        new("@ContainerSource_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ContainerSource_Id)
                    ], 3);

            public void ContainerSources_DeleteContainerSource(int? ContainerSource_Id)
                => this.ExecuteNonQuery("ContainerSources_DeleteContainerSource", [IdArg("@ContainerSource_Id", ContainerSource_Id)]);
        }
    }
}
