namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Plans_Extended, with the columns its readers use.
/// </summary>
public sealed partial class Plans_Extended
{
    public int? Application_Id { get; set; }
    public int? Environment_Id { get; set; }
    public string PlanType_Code { get; set; }
    public byte[] Plan_Bytes { get; set; }
    public int Plan_Id { get; set; }
    public string Plan_Name { get; set; }
}
