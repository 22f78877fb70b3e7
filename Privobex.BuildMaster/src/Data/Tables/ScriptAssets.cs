namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ScriptAssets, with the columns its readers use.
/// </summary>
public sealed partial class ScriptAssets
{
    public int? Application_Id { get; set; }
    public string ScriptAsset_Name { get; set; }
    public byte[] Script_Text { get; set; }
}
