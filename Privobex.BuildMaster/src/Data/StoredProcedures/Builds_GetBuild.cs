using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Builds_GetBuild through <see cref="DB.Builds_GetBuild"/>.
/// </summary>
public sealed class Builds_GetBuild(int? Application_Id, string Release_Number, string Build_Number)
{
    /// <summary>
    /// The row, if there is one, as the rows of the result.
    /// </summary>
    public IEnumerable<Tables.Builds_Extended> Execute()
    {
        var row = DB.Builds_GetBuild(Application_Id, Release_Number, Build_Number);
        return row != null ? [row] : [];
    }
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
}
