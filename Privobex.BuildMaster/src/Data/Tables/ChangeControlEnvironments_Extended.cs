namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ChangeControlEnvironments_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ChangeControlEnvironments_Extended
{
    public int ChangeControl_Id { get; set; }
    public int Environment_Id { get; set; }
    public string Environment_Name { get; set; }
}
