namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of RaftItemVersions, with the columns its readers use.
/// </summary>
public sealed partial class RaftItemVersions
{
    public byte[] Content_Bytes { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime ModifiedOn_Date { get; set; }
    public int RaftItemVersion_Number { get; set; }
    public int RaftItem_Id { get; set; }
}
