using Privobex.Extensions.SecureResources;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Package sources as the package source administration pages and the application backup page
    /// read and change them: the secure resources that are universal or NuGet package sources, which the
    /// pickers (SDK.GetPackageSources) list.
    /// </summary>
    public static partial class DB
    {
        public static Tables.PackageSources PackageSources_GetPackageSource(int? PackageSource_Id) => Context.Default.PackageSources_GetPackageSource(PackageSource_Id);
        public static int? PackageSources_CreateOrUpdatePackageSource(string Feed_Url, string PackageSource_Name, string Credential_Name, string PackageSourceType_Code, int? PackageSource_Id = null)
            => Context.Default.PackageSources_CreateOrUpdatePackageSource(Feed_Url, PackageSource_Name, Credential_Name, PackageSourceType_Code, PackageSource_Id);
        public static void PackageSources_DeletePackageSource(int? PackageSource_Id) => Context.Default.PackageSources_DeletePackageSource(PackageSource_Id);

        public sealed partial class Context
        {
            /// <summary>Every package source (the secure resources that are universal or NuGet package sources), by name.</summary>
            public IEnumerable<Tables.PackageSources> PackageSources_GetPackageSources()
                => this.SecureResources_GetSecureResources().Select(AsPackageSource).Where(s => s != null).OrderBy(s => s.PackageSource_Name).ToList();

            /// <summary>The package source with the id, or null (also for a null id).</summary>
            public Tables.PackageSources PackageSources_GetPackageSource(int? PackageSource_Id)
                => PackageSource_Id == null ? null : AsPackageSource(this.SecureResources_GetSecureResource(PackageSource_Id));

            /// <summary>Creates the source when the id is null, else updates it; returns its id. An empty credential name means anonymous access.</summary>
            public int? PackageSources_CreateOrUpdatePackageSource(string Feed_Url, string PackageSource_Name, string Credential_Name, string PackageSourceType_Code, int? PackageSource_Id = null)
                => this.SecureResources_CreateOrUpdateSecureResource(PackageSource_Name, null, null, Domains.SecureResourceTypeCode.General,
                    Persistence.SerializeToPersistedObjectXml(PackageSourceType_Code == Domains.PackageSourceTypes.NuGet ? new NuGetPackageSource { ApiEndpointUrl = Feed_Url } : new UniversalPackageSource { ApiEndpointUrl = Feed_Url }), string.IsNullOrEmpty(Credential_Name) ? null : Credential_Name, PackageSource_Id);

            public void PackageSources_DeletePackageSource(int? PackageSource_Id) => this.SecureResources_DeleteSecureResource(PackageSource_Id);

            private static Tables.PackageSources AsPackageSource(Tables.SecureResources r)
                => r?.Resource is Privobex.Extensions.PackageSources.IPackageSource source and (UniversalPackageSource or NuGetPackageSource)
                    ? new Tables.PackageSources { PackageSource_Id = r.SecureResource_Id, PackageSource_Name = r.SecureResource_Name, Feed_Url = source is UniversalPackageSource upack ? upack.ApiEndpointUrl : ((NuGetPackageSource)source).ApiEndpointUrl, Credential_Name = r.Credential_Name, PackageSourceType_Code = Domains.PackageTypes.FromPackageSource(source) }
                    : null;
        }
    }
}
