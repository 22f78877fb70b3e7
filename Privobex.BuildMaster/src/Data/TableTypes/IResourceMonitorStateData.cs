using Privobex.Data;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// A row of the procedure's table-valued argument; only the columns are declared here.
/// </summary>
public interface IResourceMonitorStateData : ITableValuedInput
{
    string Scope_Name { get; }
    string ResourceMonitorState_Configuration { get; }
}
