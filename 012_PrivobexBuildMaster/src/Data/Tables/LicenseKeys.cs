namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of LicenseKeys, with the columns its readers use.
/// </summary>
public sealed partial class LicenseKeys
{
    public string ActivationCode_Text { get; set; }
    public string LicenseKey_Text { get; set; }
}
