namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Rafts, with the columns its readers use.
/// </summary>
public sealed partial class Rafts
{
    public string Raft_Configuration { get; set; }
    public int Raft_Id { get; set; }
    public string Raft_Name { get; set; }
}
