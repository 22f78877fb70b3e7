/*
 * Builds an immutable snapshot of a universal package version, holding its source name, full name,
 * version, SHA1 and optional extended package info. Create wraps a version the caller has already
 * fetched. The CreateAsync overloads query the package source through a client built with the
 * application's credential context. One overload handles a template package, whose version must
 * first be resolved from its DefaultPackageVersion rule; the other handles a package already
 * recorded for a build. Resolving may read builds and packages from the database or list versions
 * on the feed.
 */
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Model;
using Privobex.BuildMaster.Packages;
using Privobex.Extensibility.Credentials;
using Privobex.UPack;
using Privobex.UPack.Net;

#nullable enable

namespace Privobex.BuildMaster.DataModels;

public sealed class PackageInfo
{
    private PackageInfo(string packageSourceName, string fullName, string version, HexString? sha1, RemoteUniversalPackageVersion? rompPackInfo)
    {
        this.PackageSourceName = packageSourceName;
        this.FullName = fullName;
        this.Version = version;
        this.SHA1 = sha1;
        this.Package = rompPackInfo;
    }

    public string PackageSourceName { get; }
    public string FullName { get; }
    public string Version { get; }
    public HexString? SHA1 { get; }
    public RemoteUniversalPackageVersion? Package { get; }

    /// <summary>
    /// The null-forgiving operator takes the secure resource's name as present; the extended info
    /// is passed in by the caller rather than fetched.
    /// </summary>
    public static PackageInfo Create(SecureResources source, RemoteUniversalPackageVersion package, RemoteUniversalPackageVersion? rompPackInfo) => new(
        packageSourceName: source.SecureResource_Name!,
        fullName: package.FullName.ToString(),
        version: package.Version.ToString(),
        sha1: package.SHA1,
        rompPackInfo: rompPackInfo
    );

    public static async Task<PackageInfo> CreateAsync(BuildModel model, TemplatePackage p, Context db)
    {
        var build = model.Build;
        var client = new DecrepitProGetClient(p.PackageSource, new CredentialResolutionContext(build.Application_Id, null));

        // Null comes back, for example, from Latest on a feed with no versions, from PreviousBuild
        // when there is no earlier build or it has no such package, or from Specific with no
        // version set.
        var version = await ResolveVersionAsync(db, model, p, client).ConfigureAwait(false);

        if (version == null)
        {
            throw new InvalidOperationException($"Cannot determine package version for package '{p.Name}' in source '{p.PackageSource}'.");
        }

        // The version is read back from the feed, so the full name, version and SHA1 come from the
        // feed and not from the template's settings.
        var package = await client.UpackFeed.GetPackageVersionAsync(UniversalPackageId.Parse(p.Name), UniversalPackageVersion.Parse(version)).ConfigureAwait(false);

        // The template path never loads extended package info, so Package is null here.
        return new PackageInfo(
            packageSourceName: p.PackageSource,
            fullName: package.FullName.ToString(),
            version: package.Version.ToString(),
            sha1: package.SHA1,
            rompPackInfo: null);
    }

    public static async Task<PackageInfo> CreateAsync(Packages_Extended p, Context db)
    {
        var client = new DecrepitProGetClient(p.PackageSource_Name, new CredentialResolutionContext(p.Application_Id, null));
        var package = await client.UpackFeed.GetPackageVersionAsync(UniversalPackageId.Parse(p.Package_Name), UniversalPackageVersion.Parse(p.Version_Text)).ConfigureAwait(false);
        // A second request to the source fetches the extended info for the same name and version.
        var rompPackInfo = await client.GetPackageInfoAsync(package.FullName, package.Version, default);
        return new PackageInfo(p.PackageSource_Name, package.FullName.ToString(), package.Version.ToString(), package.SHA1, rompPackInfo);
    }

    private static async Task<string?> ResolveVersionAsync(Context db, BuildModel model, TemplatePackage p, DecrepitProGetClient client)
    {
        if (p.DefaultPackageVersion == DefaultPackageVersion.Specific)
            return p.SpecificVersion;

        if (p.DefaultPackageVersion == DefaultPackageVersion.Latest)
        {
            // Asks the feed for a single entry and takes its version as the latest; an empty
            // result gives null.
            var version = (await client.UpackFeed.ListPackageVersionsAsync(UniversalPackageId.Parse(p.Name), false, 1).ConfigureAwait(false)).FirstOrDefault();
            return version?.Version.ToString();
        }

        var build = model.Build;

        if (p.DefaultPackageVersion == DefaultPackageVersion.BestMatch)
        {
            // BestMatch uses the release number itself as the package version string.
            return build.Release_Number;
        }

        if (p.DefaultPackageVersion == DefaultPackageVersion.PreviousBuild)
        {
            // find previous build
            var builds = await db.Builds_GetBuildsAsync(build.Application_Id, build.Release_Number, null, 2).ConfigureAwait(false);
            if (builds.Count == 2)
            {
                var previousBuild = builds[1];
                var previousPackageVersion = (await db.Packages_GetPackagesAsync(previousBuild.Build_Id, p.Name, p.PackageSource).ConfigureAwait(false)).FirstOrDefault();
                return previousPackageVersion?.Version_Text;
            }
            else
            {
                return null;
            }
        }
        // Any rule value not handled above is rejected with an exception.
        throw new NotImplementedException($"Specified DefaultPackageVersion ({p.DefaultPackageVersion}) is not implemented.");
    }
}
