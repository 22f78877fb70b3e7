using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DatabaseConnections_Extended, with the columns its readers use.
/// </summary>
public sealed partial class DatabaseConnections_Extended
{
    public int? Application_Id { get; set; }
    public string DatabaseConnection_Configuration { get; set; }
    public string DatabaseConnection_Description { get; set; }
    public int DatabaseConnection_Id { get; set; }
    public string DatabaseConnection_Name { get; set; }
    public int? Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public int? ExecuteOn_Server_Id { get; set; }
    public YNIndicator RestrictEnvironment_Indicator { get; set; }
}
