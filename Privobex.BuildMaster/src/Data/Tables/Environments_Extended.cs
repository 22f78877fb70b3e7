using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Environments_Extended, with the columns its readers use.
/// </summary>
public sealed partial class Environments_Extended
{
    public YNIndicator Active_Indicator { get; set; }
    public int Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public int? Parent_Environment_Id { get; set; }
    public string Parent_Environment_Name { get; set; }
}
