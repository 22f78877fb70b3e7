namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of SetupTemplates, with the columns its readers use.
/// </summary>
public sealed partial class SetupTemplates
{
    public int SetupTemplate_Id { get; set; }
    public string SetupTemplate_Name { get; set; }
    public string SetupTemplate_Configuration { get; set; }
    public bool BuiltIn_Indicator { get; set; }
}
