namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of the retention purge history: one retention policy execution, with its log.
/// </summary>
public sealed partial class RetentionPoliciesPurgeHistory
{
    public int RetentionPoliciesPurgeHistoryEntry_Id { get; set; }
    public string Original_RetentionPolicy_Name { get; set; }
    public DateTime Start_Date { get; set; }
    public DateTime? End_Date { get; set; }
    public byte[] LogText_Bytes { get; set; }
}
