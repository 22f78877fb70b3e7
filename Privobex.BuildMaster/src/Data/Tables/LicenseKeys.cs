namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of LicenseKeys, with the columns its readers use.
/// </summary>
public sealed partial class LicenseKeys
{
    public string ActivatedBy_User_Name { get; set; }
    public DateTime? ActivatedOn_Date { get; set; }
    public string ActivationCode_Text { get; set; }
    public string AddedBy_User_Name { get; set; }
    public DateTime? AddedOn_Date { get; set; }
    public string LicenseKey_Text { get; set; }
}
