using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DatabaseChangeScripts_Extended, with the columns its readers use.
/// </summary>
public sealed partial class DatabaseChangeScripts_Extended
{
    public YNIndicator Active_Indicator { get; set; }
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int? Deployable_Id { get; set; }
    public string Deployable_Name { get; set; }
    public string Group_Name { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime ModifiedOn_Date { get; set; }
    public int Numeric_Release_Number { get; set; }
    public int Release_Id { get; set; }
    public string Release_Name { get; set; }
    public string Release_Number { get; set; }
    public Guid Script_Guid { get; set; }
    public int Script_Id { get; set; }
    public string Script_Name { get; set; }
    public string Script_Text { get; set; }
}
