using Privobex.Data;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// A row of the procedure's table-valued argument; only the columns are declared here.
/// </summary>
public interface IUnitTestResultEntry : ITableValuedInput
{
    string Group_Name { get; }
    string Test_Name { get; }
    string TestStatus_Code { get; }
    DateTime? TestStarted_Date { get; }
    DateTime? TestEnded_Date { get; }
}
