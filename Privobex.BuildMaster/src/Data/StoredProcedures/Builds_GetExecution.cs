using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older name of a build execution's row: runs Builds_GetBuildExecution through <see cref="DB.Builds_GetBuildExecution"/>.
/// </summary>
public sealed class Builds_GetExecution(int? Execution_Id)
{
    /// <summary>The row, if there is one, as the rows of the result.</summary>
    public IList<Tables.BuildExecutions_Extended> Execute()
    {
        var row = DB.Builds_GetBuildExecution(Execution_Id);
        return row != null ? [row] : [];
    }
    public IEnumerable<Tables.BuildExecutions_Extended> Enumerate() => this.Execute();
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
}
