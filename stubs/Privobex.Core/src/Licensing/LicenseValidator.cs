// Replacement for the maker's core library: only the members this product calls.
using System.Security.Cryptography;

namespace Privobex.Licensing;

/// <summary>
/// Checks license keys and activation codes. Neither can be verified by this stand-in (the
/// maker's signing keys are not part of it), so every key and every activation code is refused.
/// </summary>
public static class LicenseValidator
{
    private static readonly Lazy<string> machineUID = new(ComputeMachineUID);

    /// <summary>An identifier of this machine: a hash of its machine id (or host name when there is none).</summary>
    public static string MachineUID => machineUID.Value;

    public static bool ValidateActivationCode(string activationCode, string licenseKey) => ValidateActivationCode(activationCode, licenseKey, MachineUID);

    /// <summary>False: an activation code belongs to a verified key, and no key can be verified here.</summary>
    public static bool ValidateActivationCode(string activationCode, string licenseKey, string machineUID)
    {
        // A code is signed for a verified key; with no key verifiable here, none is accepted.
        return false;
    }

    /// <summary>Throws a <see cref="LicensingException"/> unless the key and activation code are valid.</summary>
    public static void Validate(BuildMasterLicenseKey key, string activationCode, bool requireActivation)
    {
        if (key == null)
            throw new LicensingException("No license key was given.");
        if (requireActivation && !ValidateActivationCode(activationCode, key.RawKey))
            throw new LicensingException("The activation code is not valid for this license key and machine.");
    }

    public static LicenseDetails<BuildMasterLicenseKey> GetBuildMasterKeyStatus(string licenseKey, string activationCode)
    {
        if (string.IsNullOrWhiteSpace(licenseKey))
            return new LicenseDetails<BuildMasterLicenseKey>(licenseKey, null, "No license key is configured.", false, activationCode, false, "No activation code is configured.");

        if (!TryReadKey(licenseKey, out var key, out var error))
            return new LicenseDetails<BuildMasterLicenseKey>(licenseKey, null, error, false, activationCode, false, "The activation code can't be checked without a valid license key.");

        bool expired = key.ExpiresDate.HasValue && key.ExpiresDate.Value < DateTime.UtcNow;
        bool activated = ValidateActivationCode(activationCode, licenseKey);
        return new LicenseDetails<BuildMasterLicenseKey>(licenseKey, key, expired ? "The license key has expired." : "The license key is valid.", expired,
            activationCode, activated, activated ? "The activation code is valid." : "The activation code is not valid.");
    }

    private static bool TryReadKey(string licenseKey, out BuildMasterLicenseKey key, out string error)
    {
        try
        {
            key = new BuildMasterLicenseKey(licenseKey);
            error = null;
            return true;
        }
        catch (LicensingException ex)
        {
            key = null;
            error = ex.Message;
            return false;
        }
    }

    private static string ComputeMachineUID()
    {
        string id = null;
        foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
        {
            try
            {
                if (File.Exists(path))
                {
                    id = File.ReadAllText(path).Trim();
                    if (id.Length > 0)
                        break;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        id ??= Environment.MachineName;
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(PrivobexLib.UTF8Encoding.GetBytes(id));
        return BitConverter.ToString(hash, 0, 16).Replace("-", string.Empty);
    }
}
