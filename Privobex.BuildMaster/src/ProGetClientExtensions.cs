/*
 * Connects credentials and build package data to a ProGet server and its web UI. Credentials
 * become a ProGetClient using anonymous, user name and password, or API key access, and that
 * client drives a connection check that lists feeds. Build packages turn into a ProGet link, a
 * parsed package URL, compliance flags and an info block whose text, type and style follow the
 * compliance result. Feed helpers filter the server's feeds by type, using the codes and display
 * names kept in the nested domain class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Extensions.Credentials;
using Privobex.ProGet;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster
{
    public static class ProGetClientExtensions
    {
        /// <summary>
        /// Blank means null, empty or whitespace. When all three are blank the client is anonymous.
        /// Otherwise a non-blank API key wins and the user name and password are ignored; failing
        /// that, user name and password are used even if one of them is blank.
        /// </summary>
        public static ProGetClient GetClient(this ProGetServiceCredentials credentials)
        {
            ArgumentNullException.ThrowIfNull(credentials);

            if(string.IsNullOrWhiteSpace(credentials.APIKey) && string.IsNullOrWhiteSpace(credentials.UserName) && string.IsNullOrWhiteSpace(credentials.Password))
                return new ProGetClient(credentials.ServiceUrl);

            if (string.IsNullOrWhiteSpace(credentials.APIKey))
                return new ProGetClient(credentials.ServiceUrl, credentials.UserName, credentials.Password);
            else
                return new ProGetClient(credentials.ServiceUrl, credentials.APIKey);
        }
        /// <summary>
        /// Returns a failed result instead of throwing: HTTP errors give only their message, and
        /// any other exception gives its full text. Success is returned as true, which converts to
        /// ValidationResults.
        /// </summary>
        public static async Task<ValidationResults> ValidateConnectionAsync(
            this ProGetServiceCredentials credentials,
            Privobex.Diagnostics.ILogSink log = null,
            CancellationToken cancellationToken = default
        )
        {
            // This check tests for null only, so an empty API key still counts as specified and
            // rejects any non-null user name or password, even an empty one.
            if (credentials.APIKey != null)
            {
                if (credentials.UserName != null || credentials.Password != null)
                    return new ValidationResults(false, "When API Key is specified, User name and Password must be left blank");
            }

            try
            {
                var client = credentials.GetClient();

                log?.LogDebug("Checking ProGet version...");
                // The version request is made only when there is a log to write it to, so without
                // a log the health call is skipped entirely.
                if (log != null)
                {
                    var health = await client.GetInstanceHealthAsync(cancellationToken).ConfigureAwait(false);
                    log.LogInformation(health.VersionNumber);
                }

                log?.LogDebug("Checking for feed access...");
                // Every feed is enumerated just to count them. A count of zero only logs a
                // warning, so validation still succeeds.
                int feeds = 0;
                await foreach (var _ in client.ListFeedsAsync(cancellationToken).ConfigureAwait(false))
                    feeds++;

                if (feeds == 0)
                    log?.LogWarning("No available feeds.");
                else
                    log?.LogInformation($"Found {feeds} available feeds.");

                return true;
            }
            catch (HttpRequestException ex)
            {
                return new ValidationResults(false, ex.Message);
            }
            catch (Exception ex)
            {
                return new ValidationResults(false, ex.ToString());
            }
        }

        /// <summary>
        /// Trailing slashes on the server URL are removed so the path does not get a double slash,
        /// and the package URL is escaped as a query value.
        /// </summary>
        public static string ViewBuildPackageUrl(this ProGetClient client, BuildPackage package)
        {
            // note: should always be purl for a build package
            return client.Url.TrimEnd('/') + "/packages/from-purl?purl=" + Uri.EscapeDataString(package.PUrl);
        }
        /// <summary>
        /// A null or blank PUrl throws, while a non-blank value that fails to parse returns null.
        /// </summary>
        public static PUrl ParsePurl(this BuildPackage package)
        {
            ArgumentNullException.ThrowIfNull(package);
            if (string.IsNullOrWhiteSpace(package.PUrl))
                throw new ArgumentException("Package PUrl is null or empty.", nameof(package));

            return PUrl.TryParse(package.PUrl, out var p) ? p : null;
        }

        /// <summary>
        /// Both flags compare the compliance result string exactly, with case, against the
        /// constants in PGPackageAnalysisResults.
        /// </summary>
        public static bool IsNoncompliant(this BuildPackage package) => package.Compliance.Result == PGPackageAnalysisResults.Noncompliant;
        public static bool IsWarn(this BuildPackage package) => package.Compliance.Result == PGPackageAnalysisResults.Warn;

        /// <summary>
        /// Feed types are compared ignoring case, so "asset" and "Asset" both match.
        /// </summary>
        public static IAsyncEnumerable<ProGetFeed> ListAssetFeedsAsync(this ProGetClient client, CancellationToken cancellationToken = default)
        {
            return client.ListFeedsAsync(cancellationToken).Where(f => string.Equals(f.FeedType, PGFeedTypes.Asset, StringComparison.OrdinalIgnoreCase));
        }
        public static IAsyncEnumerable<ProGetFeed> ListDockerFeedsAsync(this ProGetClient client, CancellationToken cancellationToken = default)
        {
            return client.ListFeedsAsync(cancellationToken).Where(f => string.Equals(f.FeedType, PGFeedTypes.Docker, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Everything that is not an asset feed is returned, including Docker feeds and any type
        /// not in the domain list.
        /// </summary>
        public static IAsyncEnumerable<ProGetFeed> ListPackageAndDockerFeedsAsync(this ProGetClient client, CancellationToken cancellationToken = default)
        {
            return client.ListFeedsAsync(cancellationToken).Where(f => !string.Equals(f.FeedType, PGFeedTypes.Asset, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The text starts as the raw result, and only Noncompliant gets a suffix. With one
        /// unresolved issue it shows "Noncompliant (Unresolved Issues)" as an error. With all
        /// issues resolved it shows "Noncompliant (Resolved Issues)" as a warning. With no issues
        /// it stays "Noncompliant" as an error.
        /// </summary>
        public static InfoBlock CreateComplianceInfoBlock(this BuildPackage package, IEnumerable<BuildIssue> issues)
        {
            var text = package.Compliance.Result;
            var type = InfoBlockType.Error;
            if (package.Compliance.Result == PGPackageAnalysisResults.Noncompliant)
            {
                if (issues.Any(i => !i.Resolved))
                    text += " (Unresolved Issues)";
                else if (issues.Any())
                {
                    // they've all been resolved
                    type = InfoBlockType.Warning;
                    text += " (Resolved Issues)";
                }
            }

            var ib = new InfoBlock();
            ib.Controls.Add(text);
            // Warn maps to information, Error and Inconclusive to error, and Compliant or any
            // unrecognised result to success.
            ib.BlockType = package.Compliance.Result switch
            {
                PGPackageAnalysisResults.Noncompliant => type,
                PGPackageAnalysisResults.Warn => InfoBlockType.Information,
                PGPackageAnalysisResults.Error => InfoBlockType.Error,
                PGPackageAnalysisResults.Inconclusive => InfoBlockType.Error,
                _ => InfoBlockType.Success
            };

            ib.Title = package.Compliance.Detail;
            // Only Inconclusive and Error results get a solid block.
            ib.Solid = package.Compliance.Result == PGPackageAnalysisResults.Inconclusive || package.Compliance.Result == PGPackageAnalysisResults.Error;

            return ib;
        }

        /// <summary>
        /// Returns the codes, not the display names, in the fixed order of the values list.
        /// </summary>
        public static IEnumerable<string> GetFeedTypes() => PGFeedTypes.GetValues().AsEnumerable();

        /// <summary>
        /// Holds the feed type codes and their display names. Most codes are their own names, but
        /// some differ: code Maven2 displays as "Maven", code Maven as "Maven (Legacy)", and APK as
        /// "Alpine".
        /// </summary>
        [DbDataDomain]
        private static class PGFeedTypes
        {
            /// <summary>
            /// This order is what GetValues and ToArray expose. A new type has to be added here, as
            /// a constant, and in both the GetName switch and the TryParseName chain.
            /// </summary>
            private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(
                new string[] {
                    "NuGet",
                    "Chocolatey",
                    "npm",
                    "Bower",
                    "Maven",
                    "Maven2",
                    "Universal",
                    "PowerShell",
                    "Docker",
                    "RubyGems",
                    "VSIX",
                    "Asset",
                    "Debian",
                    "Debian2",
                    "PyPI",
                    "Helm",
                    "RPM",
                    "Conda",
                    "APK",
                    "CRAN",
                    "Pub",
                    "Terraform",
                    "Cargo",
                    "Composer",
                    "Conan"
                }
            );

            /// <summary>
            /// Description attributes carry the same display names that GetName returns; constants
            /// without one display as their code.
            /// </summary>
            [Description("NuGet")]
            public const string NuGet = "NuGet";
            public const string Chocolatey = "Chocolatey";
            [Description("npm")]
            public const string Npm = "npm";
            public const string Bower = "Bower";
            [Description("Maven (Legacy)")]
            public const string Maven = "Maven";
            [Description("Maven")]
            public const string Maven2 = "Maven2";
            public const string Universal = "Universal";
            [Description("PowerShell")]
            public const string PowerShell = "PowerShell";
            public const string Docker = "Docker";
            [Description("RubyGems")]
            public const string RubyGems = "RubyGems";
            [Description("VSIX")]
            public const string Vsix = "VSIX";
            public const string Asset = "Asset";
            [Description("Debian (Legacy)")]
            public const string Debian = "Debian";
            [Description("Debian")]
            public const string Debian2 = "Debian2";
            [Description("PyPI")]
            public const string Pypi = "PyPI";
            public const string Helm = "Helm";
            [Description("RPM")]
            public const string Rpm = "RPM";
            public const string Conda = "Conda";
            [Description("Alpine")]
            public const string Apk = "APK";
            [Description("CRAN")]
            public const string Cran = "CRAN";
            [Description("Dart/Flutter")]
            public const string Pub = "Pub";
            public const string Terraform = "Terraform";
            public const string Cargo = "Cargo";
            public const string Composer = "Composer";
            public const string Conan = "Conan";

            /// <summary>
            /// NuGet, Chocolatey and PowerShell feeds count as the NuGet kind; the comparison is
            /// exact and case-sensitive.
            /// </summary>
            public static bool IsNuGetType(string code) => code == NuGet || code == Chocolatey || code == PowerShell;
            public static IEnumerable<string> GetValues() => values;
            public static string[] ToArray() => values.ToArray();
            /// <summary>
            /// Maps a code to its display name by exact, case-sensitive match. An unknown or null
            /// code throws ArgumentOutOfRangeException, which is all that Validate relies on.
            /// </summary>
            public static string GetName(string code)
            {
                return code switch
                {
                    NuGet => NuGet,
                    Chocolatey => Chocolatey,
                    Npm => Npm,
                    Bower => Bower,
                    Maven => "Maven (Legacy)",
                    Maven2 => Maven,
                    Universal => Universal,
                    PowerShell => PowerShell,
                    Docker => Docker,
                    RubyGems => RubyGems,
                    Vsix => Vsix,
                    Asset => Asset,
                    Debian => "Debian (Legacy)",
                    Debian2 => Debian,
                    Pypi => Pypi,
                    Helm => Helm,
                    Rpm => Rpm,
                    Conda => Conda,
                    Apk => "Alpine",
                    Cran => Cran,
                    Pub => "Dart/Flutter",
                    Terraform => Terraform,
                    Cargo => Cargo,
                    Composer => Composer,
                    Conan => Conan,
                    _ => throw new ArgumentOutOfRangeException(nameof(code))
                };
            }
            public static void Validate(string code) => GetName(code);
            /// <summary>
            /// Both parsers map a display name back to its code: TryParseName returns null on
            /// failure, and ParseName throws the recorded error.
            /// </summary>
            public static string TryParseName(string name) => TryParseName(name, out _);
            public static string ParseName(string name) => TryParseName(name, out var error) ?? throw error;
            /// <summary>
            /// Matching ignores case: "maven (legacy)" gives Maven, "maven" gives Maven2 and
            /// "alpine" gives APK. Codes that differ from their display names, such as "Maven2",
            /// "APK" or "Pub", are not accepted as names. A null or empty name reports
            /// ArgumentNullException, and an unknown one reports ArgumentException.
            /// </summary>
            private static string TryParseName(string name, out Exception error)
            {
                if (string.IsNullOrEmpty(name))
                {
                    error = new ArgumentNullException(nameof(name));
                    return null;
                }

                var code =
                    name.Equals(NuGet, StringComparison.OrdinalIgnoreCase) ? NuGet :
                    name.Equals(Chocolatey, StringComparison.OrdinalIgnoreCase) ? Chocolatey :
                    name.Equals(Npm, StringComparison.OrdinalIgnoreCase) ? Npm :
                    name.Equals(Bower, StringComparison.OrdinalIgnoreCase) ? Bower :
                    name.Equals("Maven (Legacy)", StringComparison.OrdinalIgnoreCase) ? Maven :
                    name.Equals(Maven, StringComparison.OrdinalIgnoreCase) ? Maven2 :
                    name.Equals(Universal, StringComparison.OrdinalIgnoreCase) ? Universal :
                    name.Equals(PowerShell, StringComparison.OrdinalIgnoreCase) ? PowerShell :
                    name.Equals(Docker, StringComparison.OrdinalIgnoreCase) ? Docker :
                    name.Equals(RubyGems, StringComparison.OrdinalIgnoreCase) ? RubyGems :
                    name.Equals(Vsix, StringComparison.OrdinalIgnoreCase) ? Vsix :
                    name.Equals(Asset, StringComparison.OrdinalIgnoreCase) ? Asset :
                    name.Equals("Debian (Legacy)", StringComparison.OrdinalIgnoreCase) ? Debian :
                    name.Equals(Debian, StringComparison.OrdinalIgnoreCase) ? Debian2 :
                    name.Equals(Pypi, StringComparison.OrdinalIgnoreCase) ? Pypi :
                    name.Equals(Helm, StringComparison.OrdinalIgnoreCase) ? Helm :
                    name.Equals(Rpm, StringComparison.OrdinalIgnoreCase) ? Rpm :
                    name.Equals(Conda, StringComparison.OrdinalIgnoreCase) ? Conda :
                    name.Equals("Alpine", StringComparison.OrdinalIgnoreCase) ? Apk :
                    name.Equals(Cran, StringComparison.OrdinalIgnoreCase) ? Cran :
                    name.Equals("Dart/Flutter", StringComparison.OrdinalIgnoreCase) ? Pub :
                    name.Equals(Terraform, StringComparison.OrdinalIgnoreCase) ? Terraform :
                    name.Equals(Cargo, StringComparison.OrdinalIgnoreCase) ? Cargo :
                    name.Equals(Composer, StringComparison.OrdinalIgnoreCase) ? Composer :
                    name.Equals(Conan, StringComparison.OrdinalIgnoreCase) ? Conan :
                        null;

                if (code == null)
                {
                    error = new ArgumentException($"Domain name {name} is not valid.");
                    return null;
                }

                error = null;
                return code;
            }
        }

        /// <summary>
        /// Result strings compared by the compliance methods above; a result outside these five
        /// falls to their default branches.
        /// </summary>
        private static class PGPackageAnalysisResults
        {
            public const string Compliant = "Compliant";
            public const string Warn = "Warn";
            public const string Noncompliant = "Noncompliant";
            public const string Inconclusive = "Inconclusive";
            public const string Error = "Error";
        }
    }
}
