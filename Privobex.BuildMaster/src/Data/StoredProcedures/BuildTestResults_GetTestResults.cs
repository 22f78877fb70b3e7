using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs BuildTestResults_GetTestResults through <see cref="DB.BuildTestResults_GetTestResults"/>.
/// </summary>
public sealed class BuildTestResults_GetTestResults(int? Execution_Id, string Group_Name)
{
    public IList<Tables.BuildTestResults_Extended> Execute() => DB.BuildTestResults_GetTestResults(Execution_Id, Group_Name);
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
