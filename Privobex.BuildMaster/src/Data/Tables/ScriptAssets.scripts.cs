namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class ScriptAssets
{
    public int ScriptAsset_Id { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime? ModifiedOn_Date { get; set; }
}
