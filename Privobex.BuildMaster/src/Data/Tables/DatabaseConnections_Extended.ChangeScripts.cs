namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class DatabaseConnections_Extended
{
    public string Application_Name { get; set; }
}
