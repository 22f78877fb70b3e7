using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DatabaseChangeScriptExecutions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class DatabaseChangeScriptExecutions_Extended
{
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int? Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public string ExecutedBy_User_Name { get; set; }
    public DateTime? ExecutedOn_Date { get; set; }
    public int? Execution_Id { get; set; }
    public string Log_Text { get; set; }
    public int? Provider_Id { get; set; }
    public string Provider_Name { get; set; }
    public string Release_Name { get; set; }
    public string Release_Number { get; set; }
    public int Script_Id { get; set; }
    public string Script_Name { get; set; }
    public YNIndicator Success_Indicator { get; set; }
}
