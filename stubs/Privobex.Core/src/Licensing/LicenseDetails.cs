// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Licensing;

/// <summary>The status of a license key and its activation code, as <see cref="LicenseValidator"/> found them.</summary>
public sealed class LicenseDetails<TKey> where TKey : class
{
    internal LicenseDetails(string rawLicenseKey, TKey licenseKey, string licenseKeyStatusDescription, bool isLicenseKeyExpired,
        string activationCode, bool isActivationCodeValid, string activationCodeStatusDescription)
    {
        this.RawLicenseKey = rawLicenseKey;
        this.LicenseKey = licenseKey;
        this.LicenseKeyStatusDescription = licenseKeyStatusDescription;
        this.IsLicenseKeyExpired = isLicenseKeyExpired;
        this.ActivationCode = activationCode;
        this.IsActivationCodeValid = isActivationCodeValid;
        this.ActivationCodeStatusDescription = activationCodeStatusDescription;
    }

    public string RawLicenseKey { get; }
    /// <summary>The parsed key, or null when there is none or it could not be verified.</summary>
    public TKey LicenseKey { get; }
    public bool IsLicenseKeyValid => this.LicenseKey != null;
    public bool IsLicenseKeyExpired { get; }
    public string LicenseKeyStatusDescription { get; }
    public string ActivationCode { get; }
    public bool IsActivationCodeValid { get; }
    public string ActivationCodeStatusDescription { get; }
    /// <summary>Never: without a verified key there is no grace period to be in.</summary>
    public bool InActivationGracePeriod => false;
    public bool IsValid => this.IsLicenseKeyValid && !this.IsLicenseKeyExpired && this.IsActivationCodeValid;
}
