using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs LogMessages_GetMessages through <see cref="DB.LogMessages_GetMessages"/>.
/// </summary>
public sealed class LogMessages_GetMessages(int? Row_Count, int? Message_Level, string Category_Name, int? Application_Id, int? EventListener_Id, int? Server_Id)
{
    public IList<Tables.LogMessages_Extended> Execute() => DB.LogMessages_GetMessages(Row_Count, Message_Level, Category_Name, Application_Id, EventListener_Id, Server_Id);
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
