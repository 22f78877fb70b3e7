/*
 * Exposes named settings as static properties grouped into nested static classes, each property
 * reading and writing one stored value through BuildMasterConfiguration. Getters and setters pass
 * no key, so [CallerMemberName] supplies the property's own name, and each nested class's private
 * helpers prefix it with the class name, giving keys such as "Proxy.Port" or "Web.Log404Errors".
 * Many getters turn a missing value into a fallback. The string WriteValue helpers all finish by
 * calling BuildMasterConfig.InvalidateCache, which clears the configuration cache and raises
 * CacheInvalidated. A few members do more: the Agents advisory list is edited under a lock,
 * Licensing.SetKey writes three keys in one transaction, and Proxy installs the process-wide web
 * proxy.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privobex.Configuration;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Licensing;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.IO;

namespace Privobex.BuildMaster;

[ConfigTable<ConfigSource>]
public static partial class BuildMasterConfig
{
    /// <summary>
    /// Reads a key with no section prefix; called from a property, the key is that property's name
    /// verbatim. Key is null only when a caller passes null explicitly, and that throws
    /// ArgumentNullException before any read.
    /// </summary>
    private static string? ReadValue([CallerMemberName] string? key = null)
    {
        ArgumentNullException.ThrowIfNull(key);
        return BuildMaster.BuildMasterConfiguration.GetValue(key);
    }

    /// <summary>
    /// Writes the value and only then invalidates the cache, so handlers of CacheInvalidated run
    /// after the new value has been handed to the store. The value may be null; only the key is
    /// checked.
    /// </summary>
    private static void WriteValue(string? value, [CallerMemberName] string? key = null)
    {
        ArgumentNullException.ThrowIfNull(key);
        BuildMaster.BuildMasterConfiguration.SetValue(key, value);
        InvalidateCache();
    }

    /// <summary>
    /// Raised with a null sender and EventArgs.Empty after each invalidation; being a static event,
    /// it keeps every subscriber referenced until that subscriber unsubscribes.
    /// </summary>
    public static event EventHandler? CacheInvalidated;

    /// <summary>
    /// Clears the BuildMasterConfiguration cache before raising CacheInvalidated, so handlers run
    /// after the clear; with no subscribers the null-conditional invoke does nothing.
    /// </summary>
    public static void InvalidateCache()
    {
        BuildMasterConfiguration.InvalidateCache();
        CacheInvalidated?.Invoke(null, EventArgs.Empty);
    }

    public static partial class Agents
    {
        /// <summary>
        /// Each property in this class is keyed as "Agents." plus its own name by the helpers at
        /// the end of the class, so renaming a property changes the key it reads and writes. This
        /// flag reads false when the typed read yields null.
        /// </summary>
        [Description("Determines whether an error should occur if an executing operation's server is not associated with the environment specified in the stage target.")]
        public static bool EnforceServerRestrictions
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        /// <summary>
        /// The getter's fallback of 10 repeats the DefaultValue attribute as a separate literal;
        /// changing one does not change the other.
        /// </summary>
        [Description("The number of minutes to wait when attempting to check/update a PowerShell agent before closing the connection and trying again.")]
        [DefaultValue(10)]
        public static int PowerShellScanTimeout
        {
            get => ReadValue<int>() ?? 10;
            set => WriteValue(value);
        }
        /// <summary>
        /// No fallback: null means no instance name is stored.
        /// </summary>
        [Description("The agent instance name to connect to. When not specified, the default (unnamed) instance is used. Requires PrivobexAgent v43 or newer.")]
        public static string? InstanceId
        {
            get => ReadValue();
            set => WriteValue(value);
        }

        /// <summary>
        /// ListenerEnabled, ListenerPort and ListenerCertificateThumbprint are three independent
        /// keys; the port falls back to 46336 whenever its typed read yields null, whether or not
        /// the listener is enabled.
        /// </summary>
        [Undisclosed]
        public static bool ListenerEnabled
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        [Undisclosed, DefaultValue(46336)]
        public static int ListenerPort
        {
            get => ReadValue<int>() ?? 46336;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? ListenerCertificateThumbprint
        {
            get => ReadValue();
            set => WriteValue(value);
        }

        /// <summary>
        /// Same stored key, "Agents.UpgradeAdvisoryServers", that the two advisory methods below
        /// edit; assigning it replaces the whole comma-separated list at once.
        /// </summary>
        public static string? UpgradeAdvisoryServers { get => ReadValue(); set => WriteValue(value); }
        /// <summary>
        /// Serializes the read-modify-write in the two advisory methods within this process, so two
        /// concurrent additions cannot both read the old list and lose one entry; it gives no
        /// exclusion across processes.
        /// </summary>
        private static readonly object advisoryListLock = new ();
        /// <summary>
        /// Adds serverName unless an entry already matches it ignoring case. Example: stored
        /// "web02,web01" with serverName "web03" parses to [web02, web01]; web03 is missing, so it
        /// is added, the list sorted and rewritten as "web01, web02, web03". Existing entries keep
        /// their stored casing.
        /// </summary>
        public static void AddServerUpgradeAdvisory(string serverName)
        {
            lock (advisoryListLock)
            {
                // The full key literal is spelled out here rather than built by ReadValue, so it
                // must stay equal to "Agents." plus the UpgradeAdvisoryServers property name.
                var value = DB.Configuration_GetValue("Agents.UpgradeAdvisoryServers")?.Value_Text;

                // First entry: the name is stored alone, untrimmed and unsorted, and value is set
                // so the parse below sees it; the contains check then succeeds and no second write
                // follows.
                if (string.IsNullOrEmpty(value))
                {
                    DB.Configuration_SetValue("Agents.UpgradeAdvisoryServers", serverName);
                    value = serverName;
                }

                // Splits on commas, trims each part and drops empty ones, so "a, ,b," parses to
                // [a, b].
                List<string> list = [.. value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0)];

                // The case-insensitive check keeps "WEB01" from being added beside an existing
                // "web01".
                if (!list.Contains(serverName, StringComparer.OrdinalIgnoreCase))
                {
                    list.Add(serverName);
                    // Sorting and rejoining with ", " means every rewrite also normalizes the
                    // order and separators of entries already stored.
                    list.Sort();
                    DB.Configuration_SetValue("Agents.UpgradeAdvisoryServers", string.Join(", ", list));
                }
            }
        }

        /// <summary>
        /// Removes every entry equal to serverName ignoring case. A missing key reads as an empty
        /// string, giving an empty list and no write. Example: "web01, WEB02" with serverName
        /// "web02" leaves [web01], written back as "web01"; removing the last entry writes an empty
        /// string rather than null.
        /// </summary>
        public static void RemoveServerUpgradeAdvisory(string serverName)
        {
            lock (advisoryListLock)
            {
                var value = DB.Configuration_GetValue("Agents.UpgradeAdvisoryServers")?.Value_Text ?? string.Empty;

                List<string> list = [.. value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0)];

                // The contains check and the removal both ignore case, so an entry stored with
                // different casing from serverName is still removed.
                if (list.Contains(serverName, StringComparer.OrdinalIgnoreCase))
                {
                    list.RemoveAll(s => string.Equals(s, serverName, StringComparison.OrdinalIgnoreCase));
                    list.Sort();
                    DB.Configuration_SetValue("Agents.UpgradeAdvisoryServers", string.Join(", ", list));
                }
            }
        }
        /// <summary>
        /// Prefixes the caller's property name with "Agents.", so ListenerPort becomes
        /// "Agents.ListenerPort"; every nested class below repeats this helper pair with its own
        /// class name.
        /// </summary>
        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Agents) + "." + key);
        }

        /// <summary>
        /// Writes the prefixed key, then calls BuildMasterConfig.InvalidateCache so
        /// CacheInvalidated is raised for changes in this section too.
        /// </summary>
        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Agents) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Artifacts
    {
        /// <summary>
        /// A stored empty string falls through to the default, but whitespace has Length &gt; 0 and
        /// is returned as the path. With nothing stored the result is "/var/buildmaster/artifacts"
        /// on Linux and an empty string on other systems, which callers there receive as the path.
        /// </summary>
        [Description("The root directory on the BuildMaster server where artifacts are created and stored. Changing this value will not move existing artifacts and may cause deployment failures.")]
        public static string BasePath
        {
            get => ReadPath() is { Length: > 0 } v ? v : OperatingSystem.IsLinux() ? "/var/buildmaster/artifacts" : string.Empty;
            set => WriteValue(value);
        }

        /// <summary>
        /// Parsed with Enum.TryParse; a missing or unparsable value gives FileSystem. The setter
        /// stores the enum name from ToString, which TryParse reads back to the same member.
        /// </summary>
        [Undisclosed]
        public static ArtifactStorageMode Mode
        {
            get => Enum.TryParse(ReadValue(), out ArtifactStorageMode v) ? v : ArtifactStorageMode.FileSystem;
            set => WriteValue(value.ToString());
        }

        /// <summary>
        /// Falls back to the key "Artifacts.SecureResourceName" only when its own key reads null;
        /// an empty stored value is returned as is. The setter writes only
        /// "Artifacts.AssetSourceId", leaving the fallback key unchanged.
        /// </summary>
        [Description("When set to the name of a global ProGet Asset Directory Secure Resource, specifies the asset directory to use to store artifacts instead of the BasePath value on the local file system.")]
        public static string? AssetSourceId { get => ReadValue() ?? ReadValue("SecureResourceName"); set => WriteValue(value); }

        /// <summary>
        /// Forwards its captured key explicitly; calling ReadValue() with no argument here would
        /// make [CallerMemberName] supply "ReadPath" instead of the property name.
        /// </summary>
        private static string? ReadPath([CallerMemberName] string? key = null) => ReadValue(key);
        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Artifacts) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Artifacts) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Diagnostics
    {
        /// <summary>
        /// Falls back to 20 when the typed read yields null; no range check is made, so any stored
        /// integer is returned.
        /// </summary>
        [Description("The minimum log level to record in the diagnostics center. 0 is debug, 10 is info, 20 is warning, 30 is error.")]
        [DefaultValue(20)]
        public static int MinimumLogLevel
        {
            get => ReadValue<int>() ?? 20;
            set => WriteValue(value);
        }

        /// <summary>
        /// Nullable with no fallback; IsLoupeEnabled compares it with DateTime.UtcNow, so the
        /// stored time is treated as UTC.
        /// </summary>
        [Undisclosed]
        public static DateTime? LoupeEnabledUntil
        {
            get => ReadValue<DateTime>();
            set => WriteValue(value);
        }

        [Undisclosed]
        public static string? DbVersion
        {
            get => ReadValue();
            set => WriteValue(value);
        }

        /// <summary>
        /// True only while a stored expiry lies in the future; null or a time already passed gives
        /// false. The property is read twice, and each read goes through ReadValue on its own.
        /// </summary>
        public static bool IsLoupeEnabled()
        {
            return BuildMasterConfig.Diagnostics.LoupeEnabledUntil.HasValue && DateTime.UtcNow < BuildMasterConfig.Diagnostics.LoupeEnabledUntil;
        }

        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Diagnostics) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Diagnostics) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Extensions
    {
        /// <summary>
        /// Unlike Artifacts.BasePath, whitespace-only values count as unset here. With nothing
        /// stored the path is "/var/buildmaster/extensions" on Linux and an empty string on other
        /// systems.
        /// </summary>
        [Description("The path on the BuildMaster server that the web and service load extensions from.")]
        public static string ExtensionsPath
        {
            get
            {
                return ReadPath() is string v && !string.IsNullOrWhiteSpace(v)
                    ? v
                    : OperatingSystem.IsLinux()
                        ? "/var/buildmaster/extensions"
                        : string.Empty;
            }
            set => WriteValue(value);
        }
        /// <summary>
        /// Same fallback rule as ExtensionsPath with its own Linux default; it never falls back to
        /// ExtensionsPath.
        /// </summary>
        [Description("Extensions in this path are included with the product and are used as a fallback when not available in the extensions library path.")]
        public static string BuiltInExtensionsPath
        {
            get
            {
                return ReadPath() is string v && !string.IsNullOrWhiteSpace(v)
                    ? v
                    : OperatingSystem.IsLinux()
                        ? "/usr/local/buildmaster/extensions"
                        : string.Empty;
            }
            set => WriteValue(value);
        }
        /// <summary>
        /// The feed literal appears in the description, the DefaultValue attribute and the getter;
        /// a change has to touch all three.
        /// </summary>
        [Description("The URL of the universal feed where extensions are published. If no value is set, https://feeds.example/upack/Extensions/ is used.")]
        [DefaultValue("https://feeds.example/upack/Extensions/")]
        public static string UpdateFeedUrl
        {
            get => AH.CoalesceString(ReadValue(), "https://feeds.example/upack/Extensions/");
            set => WriteValue(value);
        }
        [Description("Overrides the default extension cache location when using the extension loader.")]
        public static string? CommonCachePath
        {
            get => ReadValue();
            set => WriteValue(value);
        }

        /// <summary>
        /// Kept as raw text; nothing in this class parses it.
        /// </summary>
        [Undisclosed]
        public static string? NextCheck
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool ShowReminder
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        /// <summary>
        /// Forwards the captured key for the same reason as Artifacts.ReadPath, so the key stays
        /// the property name.
        /// </summary>
        private static string? ReadPath([CallerMemberName] string? key = null) => ReadValue(key);
        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Extensions) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Extensions) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class InfrastructureSync
    {
        /// <summary>
        /// Enabled, DryRun and ShowBanner each read false when the typed read yields null, so with
        /// nothing stored syncing stays off.
        /// </summary>
        [Undisclosed]
        public static bool Enabled
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        /// <summary>
        /// Seconds between polls, 60 when nothing is stored; no lower bound is enforced here, so 0
        /// or negative values pass through.
        /// </summary>
        [Description("The frequency (in seconds) of polling when a synchronization source is specified.")]
        [DefaultValue(60)]
        public static int Frequency
        {
            get => ReadValue<int>() ?? 60;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool DryRun
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool ShowBanner
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        /// <summary>
        /// Stored as "InfrastructureSync.SecureResourceName", a separate key from
        /// "Artifacts.SecureResourceName".
        /// </summary>
        [Undisclosed]
        public static string? SecureResourceName
        {
            get => ReadValue();
            set => WriteValue(value);
        }

        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.InfrastructureSync) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.InfrastructureSync) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Licensing
    {
        /// <summary>
        /// Key, ActivationCode and KeyAddedDate are written together by SetKey; assigning Key
        /// through this setter leaves the other two unchanged.
        /// </summary>
        [Undisclosed, Description("The license key for BuildMaster.")]
        public static string? Key
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed, Description("The activation code for BuildMaster.")]
        public static string? ActivationCode
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        /// <summary>
        /// SetKey stores this as DateTime.UtcNow in the round-trip "O" format; the typed read
        /// returns it as a nullable DateTime.
        /// </summary>
        [Undisclosed]
        public static DateTime? KeyAddedDate
        {
            get => ReadValue<DateTime>();
            set => WriteValue(value);
        }

        /// <summary>
        /// Replaces the license in one transaction: the new key, an empty activation code and the
        /// UTC time of the change. Keys are built from nameof(Licensing) and the property names,
        /// matching the "Licensing.Key" style keys the properties read. Both invalidations come
        /// after the using block, so a commit that throws ends the method before either cache is
        /// cleared or CacheInvalidated is raised.
        /// </summary>
        public static void SetKey(string key)
        {
            using (var c = new DB.Context())
            {
                c.BeginTransaction();
                c.Configuration_SetValue(nameof(Licensing) + "." + nameof(Key), key);
                // The previous activation code is cleared by storing an empty string, not by
                // writing null.
                c.Configuration_SetValue(nameof(Licensing) + "." + nameof(ActivationCode), string.Empty);
                c.Configuration_SetValue(nameof(Licensing) + "." + nameof(KeyAddedDate), DateTime.UtcNow.ToString("O"));
                c.CommitTransaction();
            }
            InvalidateCache();
            LicensingInformation.InvalidateCache();
        }

        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Licensing) + "." + key);
        }
        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Licensing) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Onboarding
    {
        /// <summary>
        /// Both flags read false until stored, so onboarding starts out incomplete.
        /// </summary>
        [Undisclosed]
        public static bool OnboardingComplete
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool ProGetAcknowledged
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        /// <summary>
        /// No fallback; null means no value is stored.
        /// </summary>
        [Undisclosed]
        public static int? Pre2022ApplicationId
        {
            get => ReadValue<int>();
            set => WriteValue(value);
        }

        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Onboarding) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Onboarding) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Proxy
    {
        /// <summary>
        /// Defaults to true, as does UseDefault, so with nothing stored CreateFromConfig returns
        /// the system proxy.
        /// </summary>
        [Undisclosed]
        [DefaultValue(true)]
        public static bool Enabled
        {
            get => ReadValue<bool>() ?? true;
            set => WriteValue(value);
        }

        [Undisclosed]
        [DefaultValue(true)]
        public static bool UseDefault
        {
            get => ReadValue<bool>() ?? true;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool BypassOnLocal
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        /// <summary>
        /// Host, Port, UserName and Password are used only when Enabled is true and UseDefault is
        /// false.
        /// </summary>
        [Undisclosed]
        public static string? Host
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        /// <summary>
        /// 80 when nothing is stored; passed unchanged to UriBuilder in CreateFromConfig.
        /// </summary>
        [Undisclosed]
        [DefaultValue(80)]
        public static int Port
        {
            get => ReadValue<int>() ?? 80;
            set => WriteValue(value);
        }

        [Undisclosed]
        public static string? UserName
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? Password
        {
            get => ReadValue();
            set => WriteValue(value);
        }

        /// <summary>
        /// Stored as one comma-separated string; ReadArray and WriteArray decide how blanks and
        /// empty lists turn into null.
        /// </summary>
        [Undisclosed]
        public static string[]? BypassUrls
        {
            get => ReadArray();
            set => WriteArray(value);
        }

        /// <summary>
        /// Applies the configured proxy to both WebRequest.DefaultWebProxy and
        /// HttpClient.DefaultProxy. HttpClient.DefaultProxy rejects null, so a disabled proxy
        /// becomes a WebProxy with no address, which sends requests directly, while WebRequest gets
        /// null. Any exception is logged and swallowed; if it comes from the second assignment, the
        /// first has already taken effect.
        /// </summary>
        public static void ConfigureProxy()
        {
            try
            {
                Logger.Debug("Setting proxy configuration...");
                var proxy = CreateFromConfig();
                global::System.Net.WebRequest.DefaultWebProxy = proxy;
                global::System.Net.Http.HttpClient.DefaultProxy = proxy ?? new global::System.Net.WebProxy();
            }
            catch (Exception ex)
            {
                Logger.Log(MessageLevel.Error, "Error configuring proxy: " + ex.Message, nameof(Proxy), ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Splits on commas after trimming, trims each part and drops blanks, so "a.local, ,
        /// b.local" gives [a.local, b.local]. A null, whitespace or all-blank value returns null,
        /// never an empty array.
        /// </summary>
        private static string[]? ReadArray([CallerMemberName] string? key = null)
        {
            var value = ReadValue(key);
            if (string.IsNullOrWhiteSpace(value))
                return null;

            var array = value.Trim().Split(',').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();
            return array.Length == 0 ? null : array;
        }

        /// <summary>
        /// Null or empty arrays write null; otherwise entries are trimmed, blanks dropped and the
        /// rest joined with ", ", so ["a ", " ", "b"] is stored as "a, b". The key is passed on
        /// explicitly so it stays the property name.
        /// </summary>
        private static void WriteArray(string[]? value, [CallerMemberName] string? key = null)
        {
            if (value == null || value.Length == 0)
                WriteValue(null, key);
            else
                WriteValue(AH.NullIf(string.Join(", ", value.Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s))), string.Empty), key);
        }

        public static global::System.Net.IWebProxy? CreateFromConfig()
        {
            if (!Enabled)
                return null;
            if (UseDefault)
                return global::System.Net.WebRequest.GetSystemWebProxy();

            var proxy = new global::System.Net.WebProxy
            {
                BypassProxyOnLocal = BypassOnLocal,
                BypassList = BypassUrls ?? [],
                Address = new UriBuilder("http", Host, Port).Uri,
                Credentials = new global::System.Net.NetworkCredential(UserName, Password)
            };
            return proxy;
        }

        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Proxy) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Proxy) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Retention
    {
        [Description("If true, retention policies will log more details; otherwise, standard debugging log levels will be used.")]
        public static bool VerboseLoggingEnabled
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        [Description("Retain this many records of system executions (retention policy, build trigger, and general / manual).")]
        [DefaultValue(1000)]
        public static int KeepLastSystemExecutionCount
        {
            get => ReadValue<int>() ?? 1000;
            set => WriteValue(value);
        }

        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Retention) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Retention) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Saml
    {
        /// <summary>
        /// All SAML settings are separate "Saml." keys; MapGroups reads false until stored.
        /// </summary>
        [Undisclosed]
        public static string? SSOEndpoint
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? Issuer
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        /// <summary>
        /// Stored as one comma-joined string and split on commas with no trimming, so stored spaces
        /// stay part of each entry. An empty array writes null, and an empty or missing value reads
        /// back as an empty array, never null.
        /// </summary>
        [Undisclosed]
        public static string[] X509Certificates
        {
            get => ReadValue() is { Length: > 0 } value ? value.Split(',') : [];
            set => WriteValue(value is { Length: > 0 } ? string.Join(",", value) : null);
        }
        [Undisclosed]
        public static string? EmailAttribute
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? DisplayNameAttribute
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? GroupsAttribute
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool MapGroups
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Saml) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Saml) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Service
    {
        /// <summary>
        /// Not read from BuildMasterConfiguration: it comes from the AppSettings key
        /// "Service.CrashOnDbFailure", has no setter and is true only for "true" in any casing. The
        /// global:: prefix is needed because the nested System class hides the System namespace
        /// inside BuildMasterConfig.
        /// </summary>
        [Undisclosed]
        public static bool CrashOnDbFailure => global::System.Configuration.ConfigurationManager.AppSettings["Service.CrashOnDbFailure"]?.Equals("true", StringComparison.OrdinalIgnoreCase) ?? false;

        [Description("The name of the service, or INEDOBMSVC if none is specified.")]
        [DefaultValue("INEDOBMSVC")]
        public static string Name
        {
            get => AH.CoalesceString(ReadValue(), "INEDOBMSVC");
            set => WriteValue(value);
        }
        /// <summary>
        /// This throttle and the three after it are seconds between checks, with fallbacks of 60,
        /// 5, 180 and 60 when the typed read yields null; -1 and other values pass through
        /// unchanged here.
        /// </summary>
        [Description("The number of seconds between checks for event listeners to run. This value may be set to -1 to disable event listeners.")]
        [DefaultValue(60)]
        public static int EventListenerThrottle
        {
            get => ReadValue<int>() ?? 60;
            set => WriteValue(value);
        }
        [Description("The number of seconds between checks for executions to dispatch. This value may be set to -1 to disable executions.")]
        [DefaultValue(5)]
        public static int PlanExecuterThrottle
        {
            get => ReadValue<int>() ?? 5;
            set => WriteValue(value);
        }
        [Description("The number of seconds between checks for promotion requirements to verify. This value may be set to -1 to disable verification.")]
        [DefaultValue(180)]
        public static int PromotionRequirementVerifierThrottle
        {
            get => ReadValue<int>() ?? 180;
            set => WriteValue(value);
        }
        [Description("The number of seconds between checks for resource monitors. This value may be set to -1 to disable resource monitors.")]
        [DefaultValue(60)]
        public static int ResourceMonitorThrottle
        {
            get => ReadValue<int>() ?? 60;
            set => WriteValue(value);
        }

        /// <summary>
        /// Read and written as plain stored text; nothing in this class generates it.
        /// </summary>
        [Description("This key is used to encrypt communications between the Privobex service and web applications. It is generated automatically on first use. To regenerate, clear this field and restart the service and web applications.")]
        public static string? MessengerEncryptionKey
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Description("The connection string for the Privobex Service Messenger, which provides a communication channel between web nodes and the primary service node. Valid values are pipe://<pipe-name> or tcp://<host-name>:<port>. Changing this value requires the service to be restarted.")]
        public static string MessengerEndpoint
        {
            get => AH.CoalesceString(ReadValue(), OperatingSystem.IsLinux() ? string.Empty : "pipe://buildmaster-ctrl");
            set => WriteValue(value);
        }

        /// <summary>
        /// Reads false until stored; the failover timers that follow fall back to 5 and 30
        /// regardless of this flag.
        /// </summary>
        [Undisclosed]
        public static bool HighAvailabilityMode
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        [Undisclosed]
        [DefaultValue(5)]
        public static int FailoverStaleTimer
        {
            get => ReadValue<int>() ?? 5;
            set => WriteValue(value);
        }
        [Undisclosed]
        [DefaultValue(30)]
        public static int FailoverHeartbeat
        {
            get => ReadValue<int>() ?? 30;
            set => WriteValue(value);
        }

        /// <summary>
        /// Two independent flags, each false until stored; neither setter touches the other.
        /// </summary>
        [Undisclosed]
        public static bool ShutdownPreparationEnabled
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool ShutdownPreparationAutoDisable
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Service) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Service) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class ServiceUrls
    {
        /// <summary>
        /// Declared const so one text serves both the attribute arguments, which must be constants,
        /// and the getter fallback.
        /// </summary>
        private const string LegacyLicenseActivationUrl = "https://portal.example/services/v1/activate";
        [Undisclosed, Description("The URL used for automatic license activation. If not set, automatic activation will not be attempted, and product activation must be performed manually by visiting https://portal.example. The original value is: " + LegacyLicenseActivationUrl)]
        [DefaultValue(LegacyLicenseActivationUrl)]
        public static string LicenseActivation
        {
            get => AH.CoalesceString(ReadValue(), LegacyLicenseActivationUrl);
            set => WriteValue(value);
        }
        private const string LegacyProductUpdatesUrl = "https://portal.example/services/legacy/updates/buildmaster";
        [Undisclosed, Description("The URL used for product updates. The default is: " + LegacyProductUpdatesUrl)]
        [DefaultValue(LegacyProductUpdatesUrl)]
        public static string ProductUpdates
        {
            get => AH.CoalesceString(ReadValue(), LegacyProductUpdatesUrl);
            set => WriteValue(value);
        }
        private const string LegacyLicenseRequestUrl = "https://portal.example/services/v1/request-keys";
        [Undisclosed, Description("The URL used for requesting a BuildMaster license. If not set, an Otter license will need to be generated manually by visiting https://portal.example. The original value is: " + LegacyLicenseRequestUrl)]
        [DefaultValue(LegacyLicenseRequestUrl)]
        public static string LicenseRequest
        {
            get => AH.CoalesceString(ReadValue(), LegacyLicenseRequestUrl);
            set => WriteValue(value);
        }
        /// <summary>
        /// Unlike the three URLs above, the getter has no fallback and returns null when nothing is
        /// stored.
        /// </summary>
        [Undisclosed, Description("The URL used for the Privobex News RSS feed. The original value is: https://news.example/rss.xml")]
        public static string? PrivobexNewsRss
        {
            get => ReadValue();
            set => WriteValue(value);
        }

        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.ServiceUrls) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.ServiceUrls) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Smtp
    {
        /// <summary>
        /// SMTP settings are separate "Smtp." keys; Port falls back to 25 and SslEnabled to false
        /// when their typed reads yield null.
        /// </summary>
        [Undisclosed]
        public static string? FromAddress
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? Host
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        [DefaultValue(25)]
        public static int Port
        {
            get => ReadValue<int>() ?? 25;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool SslEnabled
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        [Undisclosed]
        public static string? UserName
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? Password
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Smtp) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Smtp) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class System
    {
        /// <summary>
        /// Keys here begin "System."; because this nested class is named System, code elsewhere in
        /// BuildMasterConfig has to write global::System to reach the namespace. No fallback: null
        /// when unset.
        /// </summary>
        [Description("The base URL for BuildMaster (ex: http://buildmaster:81). This is used primarily by the service and event listeners since they are independent from the web application.")]
        public static string? BaseUrl
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? WebId
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        /// <summary>
        /// Whitespace-only counts as unset; the Linux fallback is "/tmp/buildmaster/service", and
        /// other systems get an empty string. WebTempPath below follows the same rule with
        /// "/tmp/buildmaster/web".
        /// </summary>
        [Description("Root temp path for use by file system operations and executions in the BuildMaster service.")]
        public static string ServiceTempPath
        {
            get
            {
                return ReadPath() is string v && !string.IsNullOrWhiteSpace(v)
                    ? v
                    : OperatingSystem.IsLinux()
                        ? "/tmp/buildmaster/service"
                        : string.Empty;
            }
            set => WriteValue(value);
        }
        [Description("Root temp path for use by file system operations in the BuildMaster web application.")]
        public static string WebTempPath
        {
            get
            {
                return ReadPath() is string v && !string.IsNullOrWhiteSpace(v)
                    ? v
                    : OperatingSystem.IsLinux()
                        ? "/tmp/buildmaster/web"
                        : string.Empty;
            }
            set => WriteValue(value);
        }

        [Undisclosed]
        public static bool ImageBasedServicesEnabled
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        /// <summary>
        /// Forwards the captured key so the path properties keep their own names as keys.
        /// </summary>
        private static string? ReadPath([CallerMemberName] string? key = null) => ReadValue(key);
        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.System) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.System) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Updates
    {
        /// <summary>
        /// Falls back to "Maintenance"; the stored text is not checked against any list of policies
        /// here.
        /// </summary>
        [Undisclosed]
        [DefaultValue("Maintenance")]
        public static string CheckPolicy
        {
            get => AH.CoalesceString(ReadValue(), "Maintenance");
            set => WriteValue(value);
        }

        [Undisclosed]
        public static string? LatestVersion
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Updates) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Updates) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }

    public static partial class Web
    {
        /// <summary>
        /// Defaults to true, so username and password sign-in stays on until false is stored.
        /// </summary>
        [Undisclosed]
        [DefaultValue(true)]
        public static bool UsernamePasswordAuthenticationEnabled
        {
            get => ReadValue<bool>() ?? true;
            set => WriteValue(value);
        }

        /// <summary>
        /// A non-null SharedConfig value takes precedence over the stored key. The setter updates
        /// the shared config file first, except on Linux, and then the store; on Linux only the
        /// store changes, so a SharedConfig value, if present, still decides what the getter
        /// returns.
        /// </summary>
        [Undisclosed]
        public static bool IntegratedAuthenticationEnabled
        {
            get => SharedConfig.IntegratedAuthenticationEnabled ?? ReadValue<bool>() ?? false;
            set
            {
                if (!OperatingSystem.IsLinux())
                    SharedConfig.UpdateConfigFile(config => config.IntegratedAuthenticationEnabled = value);

                WriteValue(value);
            }
        }

        /// <summary>
        /// Same two-source rule as IntegratedAuthenticationEnabled: SharedConfig first, then the
        /// stored key, false when neither yields a value.
        /// </summary>
        [Undisclosed]
        public static bool UseHttpsRedirection
        {
            get => SharedConfig.UseHttpsRedirection ?? ReadValue<bool>() ?? false;
            set
            {
                if (!OperatingSystem.IsLinux())
                    SharedConfig.UpdateConfigFile(config => config.UseHttpsRedirection = value);

                WriteValue(value);
            }
        }

        [Undisclosed]
        public static bool SAMLAuthenticationEnabled
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        [Undisclosed]
        public static bool IgnoreServiceWarning
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        [Description("Determines whether a friendly error page is displayed instead of the default ASP.NET yellow screen.")]
        [DefaultValue(true)]
        public static bool CustomErrorPageEnabled
        {
            get => ReadValue<bool>() ?? true;
            set => WriteValue(value);
        }

        [Undisclosed]
        public static bool LoadBalancingMode
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        /// <summary>
        /// Minutes, 30 when nothing is stored; no bounds are checked here.
        /// </summary>
        [Description("The number of minutes to retain results of user privilege checks.")]
        [DefaultValue(30)]
        public static int PrivilegeCacheExpiration
        {
            get => ReadValue<int>() ?? 30;
            set => WriteValue(value);
        }

        [Description("Enable extra debug logging for User Directories (User Directory Preview Feature Only)")]
        public static bool UserDirectoryDebugLoggingEnabled
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        [Description("Determines whether to record Page Not Found errors in the error log.")]
        public static bool Log404Errors
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        [Undisclosed]
        public static string? AdminBannerMessage
        {
            get => ReadValue();
            set => WriteValue(value);
        }

        /// <summary>
        /// Nullable with no fallback; nothing in this class compares it with the current time.
        /// </summary>
        [Undisclosed]
        public static DateTime? AdminBannerExpiry
        {
            get => ReadValue<DateTime>();
            set => WriteValue(value);
        }

        [Undisclosed]
        public static bool UseNewGitBackend
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        [Description("When set, prevents anonymous users from receiving live notifications on active pages.")]
        public static bool DisableAnonymousLiveNotifications
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        /// <summary>
        /// Prefixes "Web.", so Log404Errors maps to "Web.Log404Errors".
        /// </summary>
        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Web) + "." + key);
        }

        /// <summary>
        /// Called last in the two setters that also update SharedConfig, so cache invalidation
        /// follows both writes.
        /// </summary>
        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Web) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }
}
