using Privobex.Data;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// A row of the procedure's table-valued argument; only the columns are declared here.
/// </summary>
public interface IFailExecutionEntry : ITableValuedInput
{
    int Execution_Id { get; }
}
