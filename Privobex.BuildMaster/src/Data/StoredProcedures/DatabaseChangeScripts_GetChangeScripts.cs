using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs DatabaseChangeScripts_GetChangeScripts through <see cref="DB.DatabaseChangeScripts_GetChangeScripts"/>.
/// </summary>
public sealed class DatabaseChangeScripts_GetChangeScripts(int? Application_Id, string Release_Number, YNIndicator? IncludeInactive_Indicator, int? DatabaseChangeScript_Count)
{
    public IList<Tables.DatabaseChangeScripts_Extended> Execute() => DB.DatabaseChangeScripts_GetChangeScripts(Application_Id, Release_Number, IncludeInactive_Indicator, DatabaseChangeScript_Count);
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
