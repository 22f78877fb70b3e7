using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs BuildTestResults_GetTestLog through <see cref="DB.BuildTestResults_GetTestLog"/>.
/// </summary>
public sealed class BuildTestResults_GetTestLog(int? Execution_Id, string Group_Name, int? Test_Sequence)
{
    public IList<Tables.BuildTestResults_Extended> Execute() => DB.BuildTestResults_GetTestLog(Execution_Id, Group_Name, Test_Sequence);
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
}
