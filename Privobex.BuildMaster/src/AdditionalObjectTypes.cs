/*
 * Holds the data objects used around builds and releases: a deployment-window check, resolved
 * package details, a package reference stored in templates, and the result of creating a build.
 * DeploymentWindowInfo computes both of its eligibility flags once, in its constructor, from the
 * windows and dates it is given. PackageInfo is built in one of two ways: from a remote package
 * already fetched, or asynchronously. On the template path it first resolves a version through
 * ResolveVersionAsync, which may read earlier builds from the database, and then fetches that
 * exact version from the feed. TemplatePackage carries the settings that ResolveVersionAsync
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Packages;
using Privobex.BuildMaster.Pipelines;
using Privobex.Data;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;
using Privobex.UPack;
using Privobex.UPack.Net;

namespace Privobex.BuildMaster
{
    public sealed class DeploymentWindowInfo
    {
        public DeploymentWindowInfo(IList<DeploymentWindow> windows, string targetStage, DateTimeOffset? scheduledPromotion, DateTimeOffset testDate)
        {
            this.Windows = windows ?? throw new ArgumentNullException(nameof(windows));
            TargetStage = targetStage ?? throw new ArgumentNullException(nameof(targetStage));
            TestDate = testDate;
            ScheduledPromotion = scheduledPromotion;
            // Only computed when a promotion is scheduled, so ScheduledPromotionInWindow stays
            // null otherwise. The scheduled time is converted to local time and both bounds are
            // inclusive. A window with no listed days matches any day; listed days are compared
            // case-insensitively with the current culture's day name, e.g. a local Monday matches
            // "monday" under an English culture.
            if (scheduledPromotion != null)
                ScheduledPromotionInWindow = windows.Count == 0 || windows.Any(w => w.Start <= scheduledPromotion.Value.ToLocalTime() && scheduledPromotion.Value.ToLocalTime() <= w.End && (w.Days == null || w.Days.Length == 0 || w.Days.Contains(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(scheduledPromotion.Value.ToLocalTime().DayOfWeek), StringComparer.CurrentCultureIgnoreCase)));
            // Unlike the scheduled check, testDate is used as given and both bounds are strict, so
            // a test exactly at a window's start or end is not eligible. An empty window list
            // makes every date eligible.
            this.IsEligible = windows.Count == 0 || windows.Any(w => w.Start < testDate && testDate < w.End && (w.Days == null || w.Days.Length == 0 || w.Days.Contains(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(testDate.DayOfWeek), StringComparer.CurrentCultureIgnoreCase)));
        }

        public bool IsEligible { get; }
        public DateTimeOffset? ScheduledPromotion { get; }
        public bool? ScheduledPromotionInWindow { get; }
        public DateTimeOffset TestDate { get; }
        public string TargetStage { get; }
        public IList<DeploymentWindow> Windows { get; }
    }
    public sealed class PackageInfo
    {
        private PackageInfo(string packageSourceName, string fullName, string version, HexString? sha1, RompPackInfo rompPackInfo)
        {
            this.PackageSourceName = packageSourceName;
            this.FullName = fullName;
            this.Version = version;
            this.SHA1 = sha1;
            this.RompPackInfo = rompPackInfo;
        }

        public string PackageSourceName { get; }
        public string FullName { get; }
        public string Version { get; }
        public HexString? SHA1 { get; }
        public RompPackInfo RompPackInfo { get; }

        /// <summary>
        /// Takes the names, version and hash straight from the already fetched package, so no feed
        /// request is made.
        /// </summary>
        public static PackageInfo Create(Privobex.SDK.PackageSourceInfo source, RemoteUniversalPackageVersion package, RompPackInfo rompPackInfo)
        {
            return new PackageInfo(source.ResourceInfo.Name, package.FullName.ToString(), package.Version.ToString(), package.SHA1, rompPackInfo);
        }
        /// <summary>
        /// Resolves the template's version and then fetches exactly that version from the
        /// template's source; RompPackInfo is left null on this path. Throws when no version
        /// resolves, for example Latest on a package with no versions, or PreviousBuild on a
        /// release's first build.
        /// </summary>
        public static async System.Threading.Tasks.Task<PackageInfo> CreateAsync(BuildModel model, TemplatePackage p, Context db)
        {
            var build = model.Build;

            var client = new ProGetClient(p.PackageSource, new CredentialResolutionContext(build.Application_Id, null));
            var version = await ResolveVersionAsync(db, model, p, client).ConfigureAwait(false);
            if (version == null)
                throw new InvalidOperationException($"Cannot determine package version for package '{p.Name}' in source '{p.PackageSource}'.");

            var package = await client.UpackFeed.GetPackageVersionAsync(Privobex.UPack.UniversalPackageId.Parse(p.Name), Privobex.UPack.UniversalPackageVersion.Parse(version)).ConfigureAwait(false);

            return new PackageInfo(p.PackageSource, package.FullName.ToString(), package.Version.ToString(), package.SHA1, null);
        }
        /// <summary>
        /// Uses the version already recorded for a stored package and also requests its
        /// RompPackInfo, which the template path does not.
        /// </summary>
        public static async System.Threading.Tasks.Task<PackageInfo> CreateAsync(Packages_Extended p, Context db)
        {
            var client = new ProGetClient(p.PackageSource_Name, new CredentialResolutionContext(p.Application_Id, null));
            var package = await client.UpackFeed.GetPackageVersionAsync(Privobex.UPack.UniversalPackageId.Parse(p.Package_Name), Privobex.UPack.UniversalPackageVersion.Parse(p.Version_Text)).ConfigureAwait(false);
            var rompPackInfo = await client.GetRompPackInfoAsync(package.FullName, package.Version, default);
            return new PackageInfo(p.PackageSource_Name, package.FullName.ToString(), package.Version.ToString(), package.SHA1, rompPackInfo);
        }

        /// <summary>
        /// Maps each DefaultPackageVersion mode to a version string and returns null when none can
        /// be found; any other mode throws. Only Latest queries the feed and only PreviousBuild
        /// queries the database.
        /// </summary>
        private static async System.Threading.Tasks.Task<string> ResolveVersionAsync(Context db, BuildModel model, TemplatePackage p, ProGetClient client)
        {
            if (p.DefaultPackageVersion == DefaultPackageVersion.Specific)
            {
                return p.SpecificVersion;
            }
            else if (p.DefaultPackageVersion == DefaultPackageVersion.Latest)
            {
                // Asks the feed for at most one version and takes it, or null when the package has
                // none.
                return (await client.UpackFeed.ListPackageVersionsAsync(Privobex.UPack.UniversalPackageId.Parse(p.Name), false, 1).ConfigureAwait(false)).FirstOrDefault()?.Version.ToString();
            }
            else if (p.DefaultPackageVersion == DefaultPackageVersion.BestMatch)
            {
                // BestMatch uses the build's release number directly as the package version text.
                var build = model.Build;
                return build.Release_Number;
            }
            else if (p.DefaultPackageVersion == DefaultPackageVersion.PreviousBuild)
            {
                var build = model.Build;

                // Requests at most two builds of the same release; fewer than two means there is
                // no earlier build, and the result is null.
                var builds = await db.Builds_GetBuildsAsync(build.Application_Id, build.Release_Number, null, 2).ConfigureAwait(false);
                if (builds.Count == 2)
                {
                    var prev = builds[1]; // second build is 'previous build' because first one is current build

                    // Takes the first matching package recorded on the earlier build, or null if
                    // that build did not include it.
                    var packages = await db.Packages_GetPackagesAsync(prev.Build_Id, p.Name, p.PackageSource).ConfigureAwait(false);
                    return packages.FirstOrDefault()?.Version_Text;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                throw new NotImplementedException($"Specified DefaultPackageVersion ({p.DefaultPackageVersion}) is not implemented.");
            }
        }
    }
    /// <summary>
    /// Persisted as part of a template: PackageSource and Name identify the package, and the mode
    /// says how its version is chosen.
    /// </summary>
    [SlimSerializable]
    public sealed class TemplatePackage
    {
        [Persistent]
        public string PackageSource { get; set; }
        [Persistent]
        public string Name { get; set; }
        /// <summary>
        /// StringEnumConverter writes the mode by name rather than as a number.
        /// </summary>
        [Persistent]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DefaultPackageVersion DefaultPackageVersion { get; set; }
        /// <summary>
        /// Only read in the Specific mode; the JSON property is omitted while it holds its default
        /// of null.
        /// </summary>
        [Persistent]
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string SpecificVersion { get; set; }
    }
    /// <summary>
    /// Ids and numbers describing a newly created build; the stage, promotion and execution are
    /// optional and stay null when not given.
    /// </summary>
    public sealed class CreatedBuild
    {
        internal CreatedBuild(int buildId, int? applicationId, string releaseNumber, string buildNumber, string pipelineStage = null, int? promotionId = null, int? executionId = null)
        {
            this.BuildId = buildId;
            this.ApplicationId = applicationId;
            this.ReleaseNumber = releaseNumber;
            this.BuildNumber = buildNumber;
            this.PipelineStage = pipelineStage;
            this.PromotionId = promotionId;
            this.ExecutionId = executionId;
        }

        public int? ApplicationId { get; }
        public int BuildId { get; }
        public string ReleaseNumber { get; }
        public string BuildNumber { get; }
        public string PipelineStage { get; }
        public int? PromotionId { get; }
        public int? ExecutionId { get; }
        /// <summary>The executions the promotion started: the one of <see cref="ExecutionId"/>, if any.</summary>
        public IReadOnlyList<int> ExecutionIds => this.ExecutionId is int id ? [id] : [];
    }
}
