namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// An application as the older navigator lists it: a row of Applications_GetApplications read for the
/// columns its readers use.
/// </summary>
public sealed partial class Applications_Slim
{
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int? ApplicationGroup_Id { get; set; }
}
