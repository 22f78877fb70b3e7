/*
 * Exposes the "CoreEx" configuration scope as static typed properties, each of which reads or
 * writes one named key through a single private instance backed by a DatabaseConfigSource. Getters
 * turn the stored text into ints, bools, string arrays, credential names and update-check state,
 * and most supply a default when the text is absent or cannot be parsed. Setters turn the value
 * back into text, or pass it to a typed WriteValue overload. Getters built directly on bool.Parse
 * have no default, so they depend on the key already holding a valid Boolean string.
 */
namespace Privobex.BuildMaster.Configuration
{
    using System;
    using System.ComponentModel;
    using Privobex.BuildMaster.Configuration.Sources;
    using Privobex.BuildMaster.Extensibility.Credentials;
    using Privobex.Configuration;
    using Privobex.Configuration.Sources;
    using Privobex.Serialization;

    /// <summary>
    /// Has only a private constructor, so callers use the static properties and never create an
    /// instance.
    /// </summary>
    public sealed class CoreExConfig : Config
    {
        /// <summary>
        /// Created once when the type is initialized, with the scope name passed to the base
        /// constructor. Every property below reads and writes through this one instance.
        /// </summary>
        private static readonly CoreExConfig i = new CoreExConfig();

        private CoreExConfig()
            : base("CoreEx")
        {
        }

        /// <summary>
        /// Gives the base class a database-backed source. Inside a web request that source serves
        /// reads from a per-request cache, so a value changed elsewhere during the request may not
        /// be seen until a later request.
        /// </summary>
        protected override IConfigSource GetConfigSource() => new DatabaseConfigSource();

        /// <summary>
        /// The older server pages set it to 0 when they show, so that agents' statuses are asked for again at once.
        /// </summary>
        public static int AgentStatusUpdateCountdown
        {
            // A missing or non-numeric stored value also reads as 0, so an unset key behaves like
            // the reset described above.
            get { int value; return int.TryParse(i.ReadValue("AgentStatusUpdateCountdown"), out value) ? value : 0; }
            set { i.WriteValue("AgentStatusUpdateCountdown", value.ToString()); }
        }
        public static string ExtensionsPath
        {
            get { return i.ReadValue("ExtensionsPath"); }
            set { i.WriteValue("ExtensionsPath", value); }
        }
        public static string ServiceName
        {
            get { return i.ReadValue("ServiceName"); }
            set { i.WriteValue("ServiceName", value); }
        }
        public static string EmailFromAddress
        {
            get { return i.ReadValue("EmailFromAddress"); }
            set { i.WriteValue("EmailFromAddress", value); }
        }
        public static string MailServerName
        {
            get { return i.ReadValue("MailServerName"); }
            set { i.WriteValue("MailServerName", value); }
        }
        public static int MailServerPort
        {
            // Falls back to 25 when the stored text is missing or not an integer. For example, ""
            // and "smtp" both give 25, while "587" gives 587.
            get { int port; return (int.TryParse(i.ReadValue("MailServerPort"), out port)) ? port : 25; }
            set { i.WriteValue("MailServerPort", value.ToString()); }
        }
        public static bool MailServerEnableSSL
        {
            // Unlike the Proxy flags, the raw text goes straight to bool.Parse, which throws for
            // null or for any text other than True/False (case ignored). This key must therefore
            // already hold a valid value.
            get { return bool.Parse(i.ReadValue("MailServerEnableSSL")); }
            set { i.WriteValue("MailServerEnableSSL", value.ToString()); }
        }
        public static string MailServerUser
        {
            get { return i.ReadValue("MailServerUser"); }
            set { i.WriteValue("MailServerUser", value); }
        }
        public static string MailServerPassword
        {
            get { return i.ReadValue("MailServerPassword"); }
            set { i.WriteValue("MailServerPassword", value); }
        }
        public static int DirectoryProvider
        {
            // The older pages' user directory provider; a missing or unparsable value reads as 0 (none).
            get { return i.ReadInt32("DirectoryProvider") ?? 0; }
            set { i.WriteValue("DirectoryProvider", value.ToString()); }
        }
        public static int UserDirectoryId
        {
            // Falls back to 1, not 0, when the key is missing or unparsable.
            get { return i.ReadInt32("UserDirectoryId") ?? 1; }
            set { i.WriteValue("UserDirectoryId", value.ToString()); }
        }
        public static string ArtifactsBasePath
        {
            get { return i.ReadValue("ArtifactsBasePath"); }
            set { i.WriteValue("ArtifactsBasePath", value); }
        }

        public static bool UseFurthestBuildForReferencedDeployable
        {
            // This uses the same strict bool.Parse as MailServerEnableSSL, with no default for a
            // missing value.
            get { return bool.Parse(i.ReadValue("UseFurthestBuildForReferencedDeployable")); }
            set { i.WriteValue("UseFurthestBuildForReferencedDeployable", value.ToString()); }
        }

        public static bool Proxy_Enable
        {
            // A missing value is first coalesced to bool.FalseString, so Parse receives "False"
            // instead of failing. The setter writes bool.ToString output ("True"/"False"), which
            // Parse reads back.
            get { return bool.Parse(Util.CoalesceStr(i.ReadValue("Proxy_Enable"), bool.FalseString)); }
            set { i.WriteValue("Proxy_Enable", value.ToString()); }
        }
        public static bool Proxy_UseDefault
        {
            get { return bool.Parse(Util.CoalesceStr(i.ReadValue("Proxy_UseDefault"), bool.FalseString)); }
            set { i.WriteValue("Proxy_UseDefault", value.ToString()); }
        }
        public static bool Proxy_BypassOnLocal
        {
            get { return bool.Parse(Util.CoalesceStr(i.ReadValue("Proxy_BypassOnLocal"), bool.FalseString)); }
            set { i.WriteValue("Proxy_BypassOnLocal", value.ToString()); }
        }
        public static string Proxy_Host
        {
            get { return i.ReadValue("Proxy_Host"); }
            set { i.WriteValue("Proxy_Host", value); }
        }
        public static int Proxy_Port
        {
            // Reads as 0 when the key is unset or non-numeric.
            get { int port; return (int.TryParse(i.ReadValue("Proxy_Port"), out port)) ? port : 0; }
            set { i.WriteValue("Proxy_Port", value.ToString()); }
        }
        public static string Proxy_Username
        {
            get { return i.ReadValue("Proxy_Username"); }
            set { i.WriteValue("Proxy_Username", value); }
        }
        public static string Proxy_Password
        {
            get { return i.ReadValue("Proxy_Password"); }
            set { i.WriteValue("Proxy_Password", value); }
        }
        public static string[] Proxy_BypassUrls
        {
            // Empty stored text is mapped to null before deserializing. The setter writes
            // Persistence's serialized form, so reads and writes use the same array encoding.
            get { return Persistence.DeserializeToStringArray(Util.NullIf(i.ReadValue("Proxy_BypassUrls"), string.Empty)); }
            set { i.WriteValue("Proxy_BypassUrls", Persistence.SerializeStringArray(value)); }
        }

        public static string ApiKey
        {
            // Both directions pass through Util.NullIf against string.Empty, so an empty key is
            // handled by the same rule on read and on write.
            get { return Util.NullIf(i.ReadValue("ApiKey"), string.Empty); }
            set { i.WriteValue("ApiKey", Util.NullIf(value, string.Empty)); }
        }

        public static string BuildMaster_BaseUrl
        {
            // All trailing slashes are stripped on both read and write, e.g. "host/app//" becomes
            // "host/app", so a value stored with or without the slash reads the same.
            get { return i.ReadValue("BuildMaster_BaseUrl").TrimEnd('/'); }
            set { i.WriteValue("BuildMaster_BaseUrl", value.TrimEnd('/')); }
        }

        public static string IntegrationUrl
        {
            // Gets the same trailing-slash trimming as BuildMaster_BaseUrl.
            get { return i.ReadValue("IntegrationUrl").TrimEnd('/'); }
            set { i.WriteValue("IntegrationUrl", value.TrimEnd('/')); }
        }

        public static UpdateNotificationChecker ExtensionUpdateCheck_Next
        {
            // Stored as the checker's ConfigValue text and rebuilt from it with
            // CreateFromConfigValue, so those two members must agree on the format.
            get { return UpdateNotificationChecker.CreateFromConfigValue(i.ReadValue("ExtensionUpdateCheck_Next")); }
            set { i.WriteValue("ExtensionUpdateCheck_Next", value.ConfigValue); }
        }
        public static bool ExtensionUpdateCheck_ShowReminder
        {
            // Strict bool.Parse again: a missing or malformed value throws instead of defaulting.
            get { return bool.Parse(i.ReadValue("ExtensionUpdateCheck_ShowReminder")); }
            set { i.WriteValue("ExtensionUpdateCheck_ShowReminder", value.ToString()); }
        }
        public static bool BuildMasterUpdateCheck_ShowReminder
        {
            get { return bool.Parse(i.ReadValue("BuildMasterUpdateCheck_ShowReminder")); }
            set { i.WriteValue("BuildMasterUpdateCheck_ShowReminder", value.ToString()); }
        }
        public static bool UseDpApiForPasswords
        {
            // Parsed with Bool.ParseF rather than bool.Parse, unlike the other raw Boolean
            // getters.
            get { return Privobex.BuildMaster.Util.Bool.ParseF(i.ReadValue("UseDpApiForPasswords")); }
            set { i.WriteValue("UseDpApiForPasswords", value.ToString()); }
        }
        public static bool EnforceServerRestrictions
        {
            // ReadBoolean yields null when there is no usable value, and "?? false" makes this
            // flag and the similar ones below default to off. These setters use WriteValue's typed
            // overload instead of calling ToString.
            get { return i.ReadBoolean("EnforceServerRestrictions") ?? false; }
            set { i.WriteValue("EnforceServerRestrictions", value); }
        }

        public static bool DisableAgentCommandQueue
        {
            get { return i.ReadBoolean("DisableAgentCommandQueue") ?? false; }
            set { i.WriteValue("DisableAgentCommandQueue", value); }
        }
        public static bool UseUniqueExecutionTempDirectory
        {
            get { return i.ReadBoolean("UseUniqueExecutionTempDirectory") ?? false; }
            set { i.WriteValue("UseUniqueExecutionTempDirectory", value); }
        }
        public static bool VerboseLoggingForRetentionPolicies
        {
            get { return i.ReadBoolean("VerboseLoggingForRetentionPolicies") ?? false; }
            set { i.WriteValue("VerboseLoggingForRetentionPolicies", value); }
        }
        public static int InfrastructureSyncFrequency
        {
            // Defaults to -1, not 0, when the key is unset or unparsable.
            get { return i.ReadInt32("InfrastructureSyncFrequency") ?? -1; }
            set { i.WriteValue("InfrastructureSyncFrequency", value); }
        }
        public static bool InfrastructureSyncEnabled
        {
            get { return i.ReadBoolean("InfrastructureSyncEnabled") ?? false; }
            set { i.WriteValue("InfrastructureSyncEnabled", value); }
        }
        public static bool InfrastructureSyncShowBanner
        {
            get { return i.ReadBoolean("InfrastructureSyncShowBanner") ?? false; }
            set { i.WriteValue("InfrastructureSyncShowBanner", value); }
        }
        public static CredentialName InfrastructureSyncCredentialName
        {
            // Stored as the credential's FullName, and the getter rebuilds it with
            // CredentialName.TryParse. Writing null stores null through the null-conditional
            // access.
            get { return CredentialName.TryParse(i.ReadValue("InfrastructureSyncCredentialName")); }
            set { i.WriteValue("InfrastructureSyncCredentialName", value?.FullName); }
        }
        public static bool InfrastructureSyncDryRun
        {
            get { return i.ReadBoolean("InfrastructureSyncDryRun") ?? false; }
            set { i.WriteValue("InfrastructureSyncDryRun", value); }
        }
        public static string ExtensionsUpdateFeedUrl
        {
            // A missing or empty value falls back to a built-in feed address through
            // AH.CoalesceString. The setter stores the given text unchanged, so the fallback is
            // applied only on read.
            get { return AH.CoalesceString(i.ReadValue("ExtensionsUpdateFeedUrl"), "https://extensions.example/feed"); }
            set { i.WriteValue("ExtensionsUpdateFeedUrl", value); }
        }

        public static bool RestartRequestedForWeb
        {
            get { return i.ReadBoolean("RestartRequestedForWeb") ?? false; }
            set { i.WriteValue("RestartRequestedForWeb", value); }
        }
        public static bool RestartRequestedForService
        {
            get { return i.ReadBoolean("RestartRequestedForService") ?? false; }
            set { i.WriteValue("RestartRequestedForService", value); }
        }

        [Description("When true, the managed SSHNET library will be used for all SSH connections. When false, the native libssh2 library will be used. Changing this setting requires a web and service restart to take effect.")]
        public static bool UseAlternateSshLibrary
        {
            get { return i.ReadBoolean("UseAlternateSshLibrary") ?? false; }
            set { i.WriteValue("UseAlternateSshLibrary", value); }
        }
    }
}
