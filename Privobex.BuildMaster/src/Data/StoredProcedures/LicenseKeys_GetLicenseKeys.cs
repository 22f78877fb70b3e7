namespace Privobex.BuildMaster.Data.StoredProcedures;

public sealed class LicenseKeys_GetLicenseKeys
{
    public IEnumerable<Tables.LicenseKeys> Execute() => DB.LicenseKeys_GetLicenseKeys();
}
