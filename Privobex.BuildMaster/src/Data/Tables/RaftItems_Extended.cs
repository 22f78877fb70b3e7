namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of RaftItems_Extended, with the columns its readers use.
/// </summary>
public sealed partial class RaftItems_Extended
{
    public int? Application_Id { get; set; }
    public byte[] Content_Bytes { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime ModifiedOn_Date { get; set; }
    public int RaftItemType_Code { get; set; }
    public int RaftItemVersion_Number { get; set; }
    public int RaftItem_Id { get; set; }
    public string RaftItem_Name { get; set; }
}
