using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Package sources of the older form, as the package source administration pages and the
    /// application import and backup pages read and change them.
    /// </summary>
    public static partial class DB
    {
        public static Tables.PackageSources PackageSources_GetPackageSource(int? PackageSource_Id) => Context.Default.PackageSources_GetPackageSource(PackageSource_Id);
        public static int? PackageSources_CreateOrUpdatePackageSource(string Feed_Url, string PackageSource_Name, string Credential_Name, string PackageSourceType_Code, int? PackageSource_Id = null)
            => Context.Default.PackageSources_CreateOrUpdatePackageSource(Feed_Url, PackageSource_Name, Credential_Name, PackageSourceType_Code, PackageSource_Id);
        public static void PackageSources_DeletePackageSource(int? PackageSource_Id) => Context.Default.PackageSources_DeletePackageSource(PackageSource_Id);

        public sealed partial class Context
        {
            /// <summary>Every package source, by name.</summary>
            public IEnumerable<Tables.PackageSources> PackageSources_GetPackageSources()
                => this.EnumerateTable<Tables.PackageSources>("PackageSources_GetPackageSources", []);

            /// <summary>The package source with the id, or null (also for a null id).</summary>
            public Tables.PackageSources PackageSources_GetPackageSource(int? PackageSource_Id)
                => PackageSource_Id == null ? null : this.ExecuteRow<Tables.PackageSources>("PackageSources_GetPackageSource", [new("@PackageSource_Id", DbType.Int32, -1, ParameterDirection.Input, PackageSource_Id)]);

            /// <summary>Creates the source when the id is null, else updates it; returns its id. An empty credential name means anonymous access.</summary>
            public int? PackageSources_CreateOrUpdatePackageSource(string Feed_Url, string PackageSource_Name, string Credential_Name, string PackageSourceType_Code, int? PackageSource_Id = null)
                => this.ExecuteScalar<int?>("PackageSources_CreateOrUpdatePackageSource",
                    [
                        new("@Feed_Url", DbType.String, -1, ParameterDirection.Input, Feed_Url),
                        new("@PackageSource_Name", DbType.String, -1, ParameterDirection.Input, PackageSource_Name),
                        new("@Credential_Name", DbType.String, -1, ParameterDirection.Input, Credential_Name),
                        new("@PackageSourceType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PackageSourceType_Code),
                        new("@PackageSource_Id", DbType.Int32, -1, ParameterDirection.InputOutput, PackageSource_Id)
                    ], 4);

            public void PackageSources_DeletePackageSource(int? PackageSource_Id)
                => this.ExecuteNonQuery("PackageSources_DeletePackageSource", [new("@PackageSource_Id", DbType.Int32, -1, ParameterDirection.Input, PackageSource_Id)]);
        }
    }
}
