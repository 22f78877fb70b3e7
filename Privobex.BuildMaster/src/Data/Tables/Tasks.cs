using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Tasks, with the columns its readers use.
/// </summary>
public sealed partial class Tasks
{
    public YNIndicator Application_Scopeable_Indicator { get; set; }
    public YNIndicator Environment_Scopeable_Indicator { get; set; }
    public int Task_Id { get; set; }
    public string Task_Name { get; set; }
}
