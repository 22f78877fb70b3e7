using System.Runtime.Caching;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Licensing;
using Privobex.Serialization;
using Privobex.Web;

#nullable enable

namespace Privobex.BuildMaster.Licensing;

public static partial class LicensingInformation
{
    private const string LicenseDetailsCacheKey = "BuildMasterLicenseKeyInfo";
    private const string LicenseComplianceResultCacheKey = "BuildMasterLicenseKeyCompliant";
    private const int MaxAutoActivationAttempts = 10;

    private static int autoActivationAttemptCount;

    /// <summary>
    /// Returns information about BuildMaster's current license status.
    /// </summary>
    public static LicenseDetails<BuildMasterLicenseKey> Current
    {
        get
        {
            return GetOrLoadLicenseInfoFromCache();
        }
    }

    private static TReturn Try<TReturn>(Func<TReturn> method, TReturn defaultReturn = default!)
    {
        try
        {
            return method();
        }
        catch
        {
            return defaultReturn;
        }
    }

    public static bool IsFreeEditionOrInvalid
    {
        get
        {
            // Any exception while reading the license yields false here, so a failing load is not
            // treated as the free edition.
            return Try(() =>
            {
                var key = Current.LicenseKey;
                return key == null || key.LicenseType == BuildMasterLicenseType.Free;
            });
        }
    }

    public static bool IsSamlInclused => IsTrialEdition || IsEnterpriseEdition;

    public static bool IsTrialEdition => Try(() => Current?.LicenseKey?.LicenseType == BuildMasterLicenseType.Trial);

    /// <summary>
    /// Enterprise means a Professional key that is explicitly not the basic edition; a null
    /// IsBasicEdition does not count.
    /// </summary>
    public static bool IsEnterpriseEdition => Try(() => Current?.LicenseKey?.LicenseType == BuildMasterLicenseType.Professional && Current?.LicenseKey?.IsBasicEdition == false);

    public static bool IsPaidEdition => Try(() => Current?.LicenseKey?.LicenseType == BuildMasterLicenseType.Professional);

    /// <summary>
    /// Enumerates all licensable properties related to BuildMaster.
    /// </summary>
    public static IEnumerable<LicensableProperty> EnumerateLicensableProperties()
    {
        var licenseStatus = GetOrLoadLicenseInfoFromCache();

        if (licenseStatus.LicenseKey == null)
            yield break;

        if (licenseStatus.LicenseKey.LicenseType != BuildMasterLicenseType.Free)
        {
            // Compares the count of named users against MaxUsers; for example 12 named users on a
            // 10-user key makes this property non-compliant.
            yield return new LicensableProperty("users",
                DB.Context.Default.Security_GetNamedUsers().Count(),
                licenseStatus.LicenseKey.MaxUsers);
        }
    }

    /// <summary>
    /// Validates that the server is compliant with the current license, else throws a <see cref="LicensingException"/>.
    /// The compliance status is cached so that this can be run by middleware when required without a performance hit.
    /// </summary>
    public static void ValidateCompliance()
    {
        // no need to do this outside of web requests
        if (AhHttpContext.Current == null)
            return;

        // Any entry under this key means the last check passed within the past 30 minutes; a
        // failing check is never cached, so it is re-run on every request until compliant.
        if (AhHttpContext.Current.Cache[LicenseComplianceResultCacheKey] != null)
            return;

        // Free editions and missing keys yield no properties, so they always pass this check.
        var noncompliantProperty = EnumerateLicensableProperties().FirstOrDefault(p => !p.Compliant);
        if (noncompliantProperty != null)
        {
            throw new LicensingException("License key property is invalid: " + noncompliantProperty.Name);
        }
        else
        {
            AhHttpContext.Current.Cache.Add(
                LicenseComplianceResultCacheKey,
                new object(),
                DateTime.UtcNow.AddMinutes(30)
            );
        }
    }

    /// <summary>
    /// Requests an activation code from the license service and sets it in the activation code config setting.
    /// Can only be called a limited number of times to prevent looping until the service returns an activation code.
    /// </summary>
    public static async Task AutoActivateAsync()
    {
        // The counter is incremented before the check, so the 10th call and every later one return
        // without contacting the service; only InvalidateCache resets it to zero.
        if (Interlocked.Increment(ref autoActivationAttemptCount) >= MaxAutoActivationAttempts)
            return;

        // A null or empty code from the service makes SetActivationCode throw, which leaves the
        // attempt counted and the caches untouched.
        SetActivationCode(await GetActivationCodeAsync());
        BuildMasterConfig.InvalidateCache();
        InvalidateCache();
    }

    public static void SetActivationCode(string? code)
    {
        if (string.IsNullOrEmpty(code))
            throw new InvalidOperationException("Activation not specified, and therefore cannot be set.");

        code = code.Trim();

        // Validated against the configured key only, without the machine UID, unlike the check on
        // codes fetched from the service.
        if (!LicenseValidator.ValidateActivationCode(code, BuildMasterConfig.Licensing.Key))
            throw new InvalidOperationException("Activation code is not valid, and therefore cannot be set.");

        BuildMasterConfig.Licensing.ActivationCode = code;
        InvalidateCache();
    }

    /// <summary>
    /// Requests an activation code for this instance using a custom HTTP client that specifies
    /// the instance's key and machine UID from <see cref="LicenseValidator"/>.
    /// </summary>
    public static async Task<string?> GetActivationCodeAsync()
    {
        if (string.IsNullOrEmpty(BuildMasterConfig.ServiceUrls.LicenseActivation))
            return null;

        var machineUID = LicenseValidator.MachineUID;

        var code = await ActivationClient.GetCodeAsync(machineUID);
        // An invalid code throws rather than returning null, so AutoActivateAsync stops before
        // anything is written to config.
        if (LicenseValidator.ValidateActivationCode(code, BuildMasterConfig.Licensing.Key, machineUID))
            return code;
        else
            throw new InvalidOperationException("The server returned an invalid activation code.");
    }

    /// <summary>
    /// Requests a trial license key to be emailed to the person with the specified address and name.
    /// </summary>
    /// <param name="email">Email address corresponding to the licensing agreement.</param>
    /// <param name="fullName">Name of the registrant to be associated with the license agreement.</param>
    /// <param name="edition">License edition to request.</param>
    /// <returns>Product key as returned by the service.</returns>
    public static async Task<string?> RequestTrialKeyAsync(string email, string fullName, BuildMasterLicenseType edition)
    {
        if (string.IsNullOrEmpty(BuildMasterConfig.ServiceUrls.LicenseRequest))
            return null;

        var key = await ActivationClient.RequestKeyAsync(email, fullName, edition).ConfigureAwait(false);
        if (key != null)
            return key;
        else
            throw new InvalidOperationException("The server returned an invalid trial key.");
    }

    public static void InvalidateCache()
    {
        var context = AhHttpContext.Current;
        if (context != null)
        {
            context.Cache.Remove(LicenseDetailsCacheKey);
            context.Cache.Remove(LicenseComplianceResultCacheKey);
        }

        // Reset together with the cache so that a new key or activation code gets a fresh set of
        // auto-activation attempts.
        autoActivationAttemptCount = 0;
    }

    private static LicenseDetails<BuildMasterLicenseKey> GetOrLoadLicenseInfoFromCache()
    {
        var httpContext = AhHttpContext.Current;
        if (httpContext == null)
        {
            // no HTTP context, so load without caching
            return GetLicenseInfo();
        }
        else if (httpContext.Cache[LicenseDetailsCacheKey] is LicenseDetails<BuildMasterLicenseKey> result)
        {
            return result;
        }
        else
        {
            result = GetLicenseInfo();
            // Only valid results are cached; an invalid status is reloaded on every call so a
            // newly set key or code takes effect at once.
            if (result.IsValid)
            {
                httpContext.Cache.Add(
                    LicenseDetailsCacheKey,
                    result,
                    DateTime.UtcNow.AddMinutes(30)
                );
            }
            return result;
        }
    }

    private static LicenseDetails<BuildMasterLicenseKey> GetLicenseInfo()
    {
        return LicenseValidator.GetBuildMasterKeyStatus(
            BuildMasterConfig.Licensing.Key,
            BuildMasterConfig.Licensing.ActivationCode
        );
    }

    private static class ActivationClient
    {
        public static async Task<string?> GetCodeAsync(string machineUID)
        {
            var client = SDK.CreateHttpClient();
            using var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["licenseKey"] = BuildMasterConfig.Licensing.Key,
                ["machineUID"] = machineUID,
                ["releaseNumber"] = PrivobexLib.ApplicationVersion?.ToString(3) ?? string.Empty,
            });

            using var response = await client.PostAsync(BuildMasterConfig.ServiceUrls.LicenseActivation, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        public static async Task<string?> RequestKeyAsync(string email, string fullName, BuildMasterLicenseType edition)
        {
            var client = SDK.CreateHttpClient();
            using var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["email"] = email,
                ["fullName"] = fullName,
                ["edition"] = edition == BuildMasterLicenseType.Free ? "Free" : "Trial",
                ["productCodesCsv"] = "BM",
            });

            using var response = await client.PostAsync(BuildMasterConfig.ServiceUrls.LicenseRequest, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            // ToDictionary throws if the response holds two key elements with the same
            // productCode, case-insensitively.
            var keys = (await System.Xml.Linq.XDocument.LoadAsync(await response.Content.ReadAsStreamAsync().ConfigureAwait(false), System.Xml.Linq.LoadOptions.None, default).ConfigureAwait(false))
                .Descendants("key")
                .ToDictionary(k => (string?)k.Attribute("productCode"), k => (string?)k, StringComparer.OrdinalIgnoreCase);

            // Only the key for product code BM is used; other keys in the response are ignored.
            if (keys.TryGetValue("BM", out string? bmKey))
                return bmKey;

            return null;
        }
    }
}
