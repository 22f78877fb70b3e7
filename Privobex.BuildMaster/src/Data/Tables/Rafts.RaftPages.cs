namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// The environment a raft is restricted to (read by the raft editor).
/// </summary>
public sealed partial class Rafts
{
    public int? Environment_Id { get; set; }
}
