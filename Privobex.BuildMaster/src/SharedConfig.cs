/*
 * Builds the product's process-wide settings from three layers: environment variables (and files
 * they name), an XML appSettings file beside the executable, and a shared XML config file under a
 * per-OS folder. Initialize reads all layers once, letting an environment value win over the
 * appSettings file and that over the shared file where both supply one. The results go into static
 * properties that stay fixed until Initialize(force: true) runs again. Other public methods edit
 * the shared file or, on Linux without it, files under /var/buildmaster/database that the readers
 * check on the next load. LoadCertificate turns the resulting certificate settings into an
 * X509Certificate2.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Privobex.Configuration;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.Security;
using Microsoft.Data.SqlClient;

namespace Privobex.BuildMaster;

public static partial class SharedConfig
{
    const string CurrentProduct = "BuildMaster";

    public static string? ConnectionString { get; private set; }
    public static string? PostgresConnectionString { get; private set; }
    public static bool? IntegratedAuthenticationEnabled { get; private set; }
    public static bool? UseHttpsRedirection { get; private set; }
    public static bool? EnableRequestLogging { get; private set; }

    public static string? RequestLoggingDirectory { get; private set; }

    public static IReadOnlyList<string>? WebServerUrls { get; private set; }
    public static IReadOnlyList<WebServerUrlInfo>? WebServerUrls23 { get; private set; }
    public static PrivobexProductCertificateConfiguration? WebServerCertificate { get; private set; }

    /// <summary>
    /// Same path that LoadConfigFile, UpdateConfigFile and the PostgreSQL editors rebuild inline;
    /// on Linux it resolves to /etc/privobex/BuildMaster.config.
    /// </summary>
    public static string ConfigurationFilePath => Path.Combine(
        GetSharedConfigFolderPath(),
        $"{CurrentProduct}.config"
    );

    /// <summary>
    /// Set only at the end of Initialize, so a call that throws midway leaves it false and the next
    /// call repeats the whole load.
    /// </summary>
    private static bool initialized;

    public static bool EmbeddedDatabaseEnabled => PostgresEnabled && PostgresConnectionString.Contains("=127.0.0.1") && PostgresConnectionString.Contains("=5728");
    public static bool PostgresEnabled { get; private set; }

    public static string GetRequestLoggingDirectory()
    {
        // A directory from the environment or the config file wins; only when both are absent does
        // the per-OS default apply.
        return RequestLoggingDirectory ?? (OperatingSystem.IsLinux()
            ? "/var/buildmaster/logs"
            : Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            CurrentProduct,
            "Logs"));
    }

    public static void Initialize(bool force = false)
    {
        // Without force, later calls are no-ops, so environment changes made after the first call
        // are not picked up.
        if (initialized && !force) return;

        var configFile = LoadConfigFile();
        // Must run only after both connection-string properties are assigned, since it reads them.
        // Example: no config file, POSTGRES_CONNECTION_STRING set and no SQL Server string gives
        // true; with both strings set, it depends on the Linux marker file.
        bool getIsPostgresEnabled()
        {
            return configFile?.PostgresEnabled
                ?? (
                    !string.IsNullOrWhiteSpace(PostgresConnectionString) && string.IsNullOrWhiteSpace(ConnectionString)
                        ? true
                        : OperatingSystem.IsLinux() && File.Exists("/var/buildmaster/database/.preferpgsql")
                );
        }

        // Null when neither appSettings file exists next to the executable, so each fileConfig?.
        // lookup below falls through to the shared file.
        var fileConfig = ReadOverrideFile(); // legacy, don't use

        // Precedence example: with BUILDMASTER_SQL_CONNECTION_STRING unset and the appSettings
        // file lacking a value, the shared file's string is used, then normalized by
        // ProcessConnectionString.
        ConnectionString = ProcessConnectionString(ReadConnectionString() ?? fileConfig?.ConnectionString ?? configFile?.ConnectionString);
        PostgresConnectionString = ReadPostgresConnectionString() ?? configFile?.PostgresConnectionString;
        PostgresEnabled = getIsPostgresEnabled();
        WebServerUrls = ReadUrls() ?? fileConfig?.Prefixes ?? configFile?.WebServerUrls;
        WebServerUrls23 = ProcessUrls(ReadUrls() ?? fileConfig?.Prefixes ?? configFile?.WebServerUrls).ToList();
        WebServerCertificate = ReadServerEndpoint() ?? configFile?.WebServerCertificate;
        IntegratedAuthenticationEnabled = ReadIntegratedAuthenticationEnabled() ?? configFile?.IntegratedAuthenticationEnabled;
        UseHttpsRedirection = ReadUseHttpsRedirection() ?? configFile?.UseHttpsRedirection;
        EnableRequestLogging = ReadEnableRequestLogging() ?? configFile?.EnableRequestLogging;
        RequestLoggingDirectory = ReadRequestLoggingDirectory() ?? configFile?.RequestLoggingDirectory;
        // An environment key is used as given; only the config file's value goes through
        // AH.Unprotect before ConfigureEncryption checks its length.
        ConfigureEncryption(ReadEncryptionKey() ?? AH.Unprotect(configFile?.EncryptionKey));

        initialized = true;
    }

    public static void UpdateConfigFile(Action<PrivobexProductConfigurationFile> updateAction)
    {
        Logger.Debug($"Attempting to update shared configuration for {CurrentProduct}.");

        // Unlike Initialize, a missing file is an error here, since there is nothing to update.
        var configFile = LoadConfigFile() ?? throw new FileNotFoundException($"Cannot load shared configuration for {CurrentProduct}.");
        Logger.Debug("Updating shared configuration.");
        updateAction(configFile);

        var configFilePath = Path.Combine(GetSharedConfigFolderPath(), $"{CurrentProduct}.config");
        Logger.Debug($"Saving changes to {configFilePath}.");
        // In-memory properties are not refreshed; call Initialize(force: true) to apply the saved
        // change.
        configFile.Save(configFilePath);
    }
    private static PrivobexProductConfigurationFile? LoadConfigFile()
    {
        Logger.Debug($"Attempting to use shared configuration for {CurrentProduct}.");

        var configFilePath = Path.Combine(GetSharedConfigFolderPath(), $"{CurrentProduct}.config");
        var configFile = PrivobexProductConfigurationFile.Load(configFilePath);
        // A null result is logged as a missing file and returned, which makes Initialize fall back
        // to environment values and defaults.
        if (configFile == null)
        {
            Logger.Debug($"Shared configuration file not found at {configFilePath}.");
            return configFile;
        }
        else
        {
            Logger.Debug($"Shared configuration file loaded from {configFilePath}.");
            return configFile;
        }
    }

    private static void ConfigureEncryption(string? key)
    {
        // Requires exactly 32 characters; a 31- or 64-character key gets the same plain-text
        // warning as no key.
        if (!string.IsNullOrWhiteSpace(key) && key.Length == 32)
        {
            try
            {
                // If this throws, the warning is logged and Encrypter.Default keeps whatever value
                // it had.
                Encrypter.Default = new Encrypter((byte[]?)null, AH.ParseHex(key));
            }
            catch (Exception ex)
            {
                Logger.Warning($"Could not set encryption key: {ex.Message}");
            }
        }
        else
        {
            Logger.Warning("No encryption key is configured. Credentials will be stored in plain text.");
        }
    }

    private static string[]? ReadUrls()
    {
        string? urlsEnv = Environment.GetEnvironmentVariable("ASPNETCORE_URLS");

        if (!string.IsNullOrWhiteSpace(urlsEnv))
            return urlsEnv.Split(';').Select(u => u.Trim()).Where(u => u.Length > 0).ToArray();

        return null;
    }

    private static IEnumerable<WebServerUrlInfo> ProcessUrls(IEnumerable<string>? urls)
    {
        // A null list yields nothing, and entries TryParse rejects are skipped silently.
        foreach (var url in urls ?? [])
        {
            if (WebServerUrlInfo.TryParse(url, out var info))
            {
                yield return info!;
            }
        }
    }

    private static PrivobexProductCertificateConfiguration? ReadServerEndpoint()
    {
        var workingDir = "/var/buildmaster/ssl";

        var config = new PrivobexProductCertificateConfiguration();
        var certFileEnv = Environment.GetEnvironmentVariable("SSL_CERT_FILE");
        if (!string.IsNullOrWhiteSpace(certFileEnv))
        {
            config.CertFile = certFileEnv.Trim();
            // Example on Linux: SSL_CERT_FILE=site.pem becomes a path under /var/buildmaster/ssl,
            // while /etc/ssl/site.pem is kept as is.
            if (OperatingSystem.IsLinux() && !config.CertFile.StartsWith("/"))
                config.CertFile = PathEx.Combine(workingDir, config.CertFile);
        }
        var keyFileEnv = Environment.GetEnvironmentVariable("SSL_KEY_FILE");
        if (!string.IsNullOrWhiteSpace(keyFileEnv))
        {
            config.KeyFile = keyFileEnv.Trim();
            if (OperatingSystem.IsLinux() && !config.KeyFile.StartsWith("/"))
                config.KeyFile = PathEx.Combine(workingDir, config.KeyFile);
        }

        var passwordEnv = Environment.GetEnvironmentVariable("SSL_PASSWORD");
        if (!string.IsNullOrWhiteSpace(passwordEnv))
        {
            config.Password = passwordEnv.Trim();
        }

        var allowInvalid = Environment.GetEnvironmentVariable("SSL_ALLOW_INVALID");
        // AllowInvalid is read only when SSL_ALLOW_INVALID is set.
        if (!string.IsNullOrWhiteSpace(allowInvalid))
            config.AllowInvalid = bool.TryParse(allowInvalid, out var p) && p;

        // Without a certificate file the key, password and AllowInvalid values are discarded and
        // Initialize falls back to the config file's certificate.
        return config.CertFile == null ? null : config;
    }

    public static void AddPostgreSqlConnection(string connectionString, bool enable = false)
    {
        var configFilePath = Path.Combine(GetSharedConfigFolderPath(), $"{CurrentProduct}.config");
        // With a shared config file the XML is edited in place; only Linux may fall back to the
        // plain file, and other systems throw.
        if (File.Exists(configFilePath))
        {
            var doc = XDocument.Load(configFilePath);
            var pgsqlElem = doc.Root!.Element("PostgresConnectionString");
            if (pgsqlElem != null)
            {
                pgsqlElem.Value = connectionString;
            }
            else
            {
                // The new element goes right after ConnectionString, or first under the root when
                // there is none.
                var sqlElem = doc.Root!.Element("ConnectionString");
                if (sqlElem == null)
                    doc.Root!.AddFirst(new XElement("PostgresConnectionString", connectionString));
                else
                    sqlElem.AddAfterSelf(new XElement("PostgresConnectionString", connectionString));
            }

            doc.Save(configFilePath);
        }
        else if (OperatingSystem.IsLinux())
        {
            // Overwrites the whole file; ReadPostgresConnectionString reads it back only when no
            // environment variable supplies a string.
            File.WriteAllText("/var/buildmaster/database/.pgsqlconn", connectionString, PrivobexLib.UTF8Encoding);
        }
        else
        {
            throw new NotSupportedException("Configuration file is required if not running on Linux.");
        }

        // Updates the current process right away; enable sets only the in-memory flag and writes
        // nothing that records it.
        PostgresConnectionString = connectionString;
        if (enable)
        {
            PostgresEnabled = true;
        }
    }
    /// <summary>
    /// Neither this nor EnableSqlServer changes the in-memory PostgresEnabled, so the switch takes
    /// effect on the next Initialize.
    /// </summary>
    public static void DisableSqlServer()
    {
        var configFilePath = Path.Combine(GetSharedConfigFolderPath(), $"{CurrentProduct}.config");
        if (File.Exists(configFilePath))
        {
            var doc = XDocument.Load(configFilePath);
            // Expects a PostgresConnectionString element to exist, as AddPostgreSqlConnection
            // creates.
            doc.Root!.Element("PostgresConnectionString")!.SetAttributeValue("Enabled", true);
            doc.Save(configFilePath);
        }
        else if (OperatingSystem.IsLinux())
        {
            // An empty marker file; getIsPostgresEnabled checks only that it exists, and only when
            // the config file gives no PostgresEnabled value.
            File.WriteAllBytes("/var/buildmaster/database/.preferpgsql", []);
        }
        else
        {
            throw new NotSupportedException("Configuration file is required if not running on Linux.");
        }
    }
    public static void EnableSqlServer()
    {
        var configFilePath = Path.Combine(GetSharedConfigFolderPath(), $"{CurrentProduct}.config");
        if (File.Exists(configFilePath))
        {
            var doc = XDocument.Load(configFilePath);
            doc.Root!.Element("PostgresConnectionString")!.SetAttributeValue("Enabled", false);
            doc.Save(configFilePath);
        }
        else if (OperatingSystem.IsLinux())
        {
            File.Delete("/var/buildmaster/database/.preferpgsql");
        }
        else
        {
            throw new NotSupportedException("Configuration file is required if not running on Linux.");
        }
    }


    private static string? ProcessConnectionString(string? connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
            return null;

        // The builder then parses the adjusted string, so any key it rejects throws out of
        // Initialize.
        connectionString = PrivobexSqlUtil.EnsureRequireEncryptionDefaultsToFalse(connectionString);
        var sqlcsb = new SqlConnectionStringBuilder(connectionString);
        // Raises the pool limit to at least 1000: a string with Max Pool Size=100 comes out with
        // 1000, while 2000 stays 2000.
        if (sqlcsb.MaxPoolSize < 1000)
            sqlcsb.MaxPoolSize = 1000;

        return sqlcsb.ToString();
    }

    private static string? ReadConnectionString()
    {
        var sqlEnv = Environment.GetEnvironmentVariable("BUILDMASTER_SQL_CONNECTION_STRING");
        if (!string.IsNullOrWhiteSpace(sqlEnv))
            return sqlEnv.Trim();

        // The file form is used only when the direct variable is blank; its first non-blank line,
        // trimmed, is the value.
        var sqlFile = Environment.GetEnvironmentVariable("BUILDMASTER_SQL_CONNECTION_STRING_FILE")?.Trim();
        if (!string.IsNullOrEmpty(sqlFile))
        {
            try
            {
                // Any failure opening or reading the file is swallowed and yields null, as an
                // empty file would.
                using var reader = File.OpenText(sqlFile);
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                        return line.Trim();
                }
            }
            catch { }
        }

        return null;
    }

    private static string? ReadPostgresConnectionString()
    {
        var sqlEnv = Environment.GetEnvironmentVariable("POSTGRES_CONNECTION_STRING");
        if (!string.IsNullOrWhiteSpace(sqlEnv))
            return sqlEnv.Trim();

        sqlEnv = Environment.GetEnvironmentVariable("BUILDMASTER_POSTGRES_CONNECTION_STRING");
        if (!string.IsNullOrWhiteSpace(sqlEnv))
            return sqlEnv.Trim();

        // Checked after both direct variables, so any one of them overrides the named file.
        var sqlFile = Environment.GetEnvironmentVariable("BUILDMASTER_POSTGRES_CONNECTION_STRING_FILE");
        var fileSqlCsb = ReadFromFile(sqlFile);
        if (fileSqlCsb != null)
            return fileSqlCsb;

        if (!OperatingSystem.IsLinux())
            return null;

        // The last fallback is the file AddPostgreSqlConnection writes when no shared config file
        // exists.
        return  ReadFromFile("/var/buildmaster/database/.pgsqlconn");
    }

    /// <summary>
    /// Returns the first non-blank line, trimmed; a blank name, unreadable file or all-blank file
    /// gives null.
    /// </summary>
    private static string? ReadFromFile(string? fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
            return null;

        try
        {
            using var reader = File.OpenText(fileName.Trim());
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                if (!string.IsNullOrWhiteSpace(line))
                    return line.Trim();
            }
        }
        catch { }

        return null;
    }

    private static string? ReadEncryptionKey()
    {
        var encryptionKeyEnv = Environment.GetEnvironmentVariable("BUILDMASTER_ENCRYPTION_KEY");
        if (!string.IsNullOrWhiteSpace(encryptionKeyEnv))
            return encryptionKeyEnv.Trim();

        // Same first-non-blank-line file rule as ReadFromFile, with errors likewise ignored.
        var encryptionKeyFile = Environment.GetEnvironmentVariable("BUILDMASTER_ENCRYPTION_KEY_FILE")?.Trim();
        if (!string.IsNullOrEmpty(encryptionKeyFile))
        {
            try
            {
                using var reader = File.OpenText(encryptionKeyFile);
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                        return line.Trim();
                }
            }
            catch { }
        }

        return null;
    }

    private static bool? ReadIntegratedAuthenticationEnabled()
    {
        var enabledEnv = Environment.GetEnvironmentVariable("BUILDMASTER_INTEGRATED_AUTHENTICATION");
        // bool.TryParse accepts only true or false, case-insensitively, so "1" or "yes" give
        // false, and since false is not null the config file value is then ignored.
        if (!string.IsNullOrWhiteSpace(enabledEnv))
            return bool.TryParse(enabledEnv, out bool lpEnabled) && lpEnabled;

        return null;
    }

    private static bool? ReadUseHttpsRedirection()
    {
        var enabledEnv = Environment.GetEnvironmentVariable("BUILDMASTER_USE_HTTPS_REDIRECTION");
        // Same parse rule as ReadIntegratedAuthenticationEnabled: a set but unparseable value
        // means false, not fallback.
        if (!string.IsNullOrWhiteSpace(enabledEnv))
            return bool.TryParse(enabledEnv, out bool lpEnabled) && lpEnabled;

        return null;
    }

    private static bool? ReadEnableRequestLogging()
    {
        var enabledEnv = Environment.GetEnvironmentVariable("ENABLE_REQUEST_LOGGING");
        // Same parse rule: a set but unparseable value means false, not fallback.
        if (!string.IsNullOrWhiteSpace(enabledEnv))
            return bool.TryParse(enabledEnv, out bool lpEnabled) && lpEnabled;

        return null;
    }

    private static string? ReadRequestLoggingDirectory()
    {
        var logDir = Environment.GetEnvironmentVariable("REQUEST_LOGGING_DIRECTORY");

        if (string.IsNullOrWhiteSpace(logDir))
            return null;

        // Returned untrimmed, unlike the other environment readers.
        return logDir;
    }

    private static string GetSharedConfigFolderPath()
    {
        // All products' shared files live in this one folder, told apart by the file name.
        return OperatingSystem.IsLinux()
            ? $"/etc/privobex"
            : Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Privobex",
                "SharedConfig");
    }

    private static AppConfigOverride? ReadOverrideFile()
    {
        // App_appSettings.config is preferred; Web_appSettings.config is read only when the first
        // is missing.
        var appConfigPath = Path.Combine(AppContext.BaseDirectory, "App_appSettings.config");
        if (!File.Exists(appConfigPath))
        {
            appConfigPath = Path.Combine(AppContext.BaseDirectory, "Web_appSettings.config");
            if (!File.Exists(appConfigPath))
                return null;
        }

        var xdoc = XDocument.Load(appConfigPath);
        // Keys match case-insensitively on the key attribute of add elements under the root; the
        // first match wins.
        string? getValueOrDefault(string keyName)
        {
            var element = xdoc.Root
                !.Elements("add")
                .FirstOrDefault(
                    i => string.Equals((string?)i.Attribute("key"), keyName, StringComparison.OrdinalIgnoreCase)
                );
            // An empty value attribute counts as absent, so it cannot blank out a later layer.
            return element == null ? null : AH.NullIf((string?)element.Attribute("value"), string.Empty);
        }

        // The PrivobexLib key is tried first, and the Core key only when it is missing or empty.
        string? connectionString = getValueOrDefault("PrivobexLib.DbConnectionString") ?? getValueOrDefault("Core.DbConnectionString");

        bool? integratedWebServerEnabled =
            bool.TryParse(getValueOrDefault("IntegratedWebServer.Enabled"), out bool t)
            ? t
            : null;

        // Unlike ReadUrls, empty entries are kept: "a;;b" becomes ["a", "", "b"], and ProcessUrls
        // later drops the empty one.
        string[]? urls = getValueOrDefault("IntegratedWebServer.Prefixes")?.Split(';').Select(u => u.Trim()).ToArray();

        return new(
            ConnectionString: connectionString,
            IntegratedWebServerEnabled: integratedWebServerEnabled,
            Prefixes: urls
        );
    }

    /// <summary>
    /// A null config or any load failure yields null rather than an exception; a certificate file
    /// takes precedence over store lookups.
    /// </summary>
    public static X509Certificate2? LoadCertificate(this PrivobexProductCertificateConfiguration config)
    {
        if (config == null)
            return null;

        if (!string.IsNullOrWhiteSpace(config.CertFile))
        {
            try
            {
                // LoadCertificateFromFile doesn't work for linux: https://github.com/dotnet/runtime/issues/23749
                // so we need to do LoadPkcs12FromFile; however, PKCS12 only works for RSA certificates,
                // so we need to convert to PEM if that's what we have.
                if (config.CertFile.EndsWith(".pem"))
                {
                    // PEM input is read with its separate key file, decrypted only when a password
                    // is set.
                    using var temp = string.IsNullOrWhiteSpace(config.Password)
                        ? X509Certificate2.CreateFromPemFile(config.CertFile, config.KeyFile)
                        : X509Certificate2.CreateFromEncryptedPemFile(config.CertFile, config.Password, config.KeyFile);

                    // Exporting to PFX and reloading gives a certificate whose private key loads
                    // by the PKCS12 path.
                    return X509CertificateLoader.LoadPkcs12(temp.Export(X509ContentType.Pfx), null);
                }

                // Without a password the file is loaded as a plain certificate; with one it is
                // treated as PKCS12.
                return string.IsNullOrWhiteSpace(config.Password)
                    ? X509CertificateLoader.LoadCertificateFromFile(config.CertFile)
                    : X509CertificateLoader.LoadPkcs12FromFile(config.CertFile, config.Password);
            }
            catch { }
        }
        else
        {
            // When a thumbprint is set this block always returns, so Subject is consulted only
            // when Thumbprint is blank.
            if (!string.IsNullOrWhiteSpace(config.Thumbprint))
            {
                try
                {
                    using var store = new X509Store(config.Store, config.Location);
                    store.Open(OpenFlags.OpenExistingOnly);
                    // Several matches are possible, so the one with the latest NotAfter date is
                    // returned.
                    return
                        (from X509Certificate2 c in store.Certificates
                         where c.Thumbprint.Equals(config.Thumbprint, StringComparison.OrdinalIgnoreCase)
                         orderby c.NotAfter descending
                         select c)
                        .FirstOrDefault();
                }
                catch
                {
                    return null;
                }
            }
            // Compares the simple subject name case-insensitively, and again prefers the latest
            // expiry.
            if (!string.IsNullOrWhiteSpace(config.Subject))
            {
                try
                {
                    using var store = new X509Store(config.Store, config.Location);
                    store.Open(OpenFlags.OpenExistingOnly);
                    return
                        (from X509Certificate2 c in store.Certificates
                         where c.GetNameInfo(X509NameType.SimpleName, forIssuer: false).Equals(config.Subject, StringComparison.OrdinalIgnoreCase)
                         orderby c.NotAfter descending
                         select c)
                        .FirstOrDefault();
                }
                catch { }
            }
        }

        return null;
    }

    /// <summary>
    /// Holds the three values the appSettings file can supply; Initialize reads ConnectionString
    /// and Prefixes from it.
    /// </summary>
    private sealed record AppConfigOverride(string? ConnectionString, bool? IntegratedWebServerEnabled, string[]? Prefixes);

    public sealed partial record WebServerUrlInfo(string Url, bool IsHttps, string HostName, int Port)
    {
        /// <summary>
        /// Needs an explicit port and allows one trailing slash; the host may not contain a colon,
        /// so a URL without a port or with any path is rejected.
        /// </summary>
        private static readonly Regex urlRegex = new(@"^(?<scheme>https?)://(?<host>[^:]+):(?<port>\d+)/?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static Regex UrlRegex() => urlRegex;

        public static bool TryParse(string maybeUrl, out WebServerUrlInfo? info)
        {
            var match = UrlRegex().Match(maybeUrl);
            if (match.Success)
            {
                info = new WebServerUrlInfo(
                    Url: maybeUrl,
                    IsHttps: match.Groups["scheme"].Value.Length == 5,
                    HostName: match.Groups["host"].Value,
                    Port: int.Parse(match.Groups["port"].Value)
                );
                return true;
            }

            info = null;
            return false;
        }
    }
}
