namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Environments_Extended
{
    public int Servers_Count { get; set; }
}
