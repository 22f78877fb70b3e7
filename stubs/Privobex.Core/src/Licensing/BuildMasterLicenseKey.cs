// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Licensing;

/// <summary>
/// A license key read from its text. The maker's key format and the key that signs it are not
/// part of this stand-in, so no key text can be verified: the constructor refuses every key with
/// a <see cref="LicensingException"/>, and the product stays on its unlicensed path.
/// </summary>
public sealed class BuildMasterLicenseKey
{
    public BuildMasterLicenseKey(string licenseKey)
    {
        if (string.IsNullOrWhiteSpace(licenseKey))
            throw new LicensingException("No license key was given.");

        this.RawKey = licenseKey.Trim();
        throw new LicensingException("The license key could not be verified.");
    }

    public string RawKey { get; }
    public BuildMasterLicenseType LicenseType { get; }
    public bool IsEnabled { get; }
    public bool? IsBasicEdition { get; }
    public DateTime CreatedDate { get; }
    public DateTime? ExpiresDate { get; }
    public int MaxUsers { get; }
    public int? MaxFullUsers { get; }
    public int? MaxLimitedUsers { get; }
    public int? MaxApprovalUsers { get; }
    /// <summary>Whether the key allows user directories other than the built-in one.</summary>
    public bool Ldap { get; }

    public override string ToString() => this.RawKey;
}
