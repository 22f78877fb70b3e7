using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs DatabaseChangeScripts_GetChangeScript through <see cref="DB.DatabaseChangeScripts_GetChangeScript"/>.
/// </summary>
public sealed class DatabaseChangeScripts_GetChangeScript(int? Script_Id)
{
    /// <summary>
    /// The row, if there is one, as the rows of the result.
    /// </summary>
    public IEnumerable<Tables.DatabaseChangeScripts_Extended> Execute()
    {
        var row = DB.DatabaseChangeScripts_GetChangeScript(Script_Id);
        return row != null ? [row] : [];
    }
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
}
