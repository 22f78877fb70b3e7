using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Scripts_Extended (a legacy script with the text of its latest version), with the
/// columns its readers use.
/// </summary>
public sealed partial class Scripts_Extended
{
    public int Script_Id { get; set; }
    public string Script_Name { get; set; }
    public string Description_Text { get; set; }
    public string ScriptType_Code { get; set; }
    public YNIndicator Active_Indicator { get; set; }
    public YNIndicator AutoSync_Indicator { get; set; }
    public string CreatedBy_User_Name { get; set; }
    public DateTime? CreatedOn_Date { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime? ModifiedOn_Date { get; set; }
    public byte[] LatestVersion_Bytes { get; set; }
}
