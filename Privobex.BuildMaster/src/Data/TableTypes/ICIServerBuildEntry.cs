using Privobex.Data;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// A row of the procedure's table-valued argument; only the columns are declared here.
/// </summary>
public interface ICIServerBuildEntry : ITableValuedInput
{
    string CIBuild_Id { get; }
    string CIBuild_Number { get; }
    string CIBuild_Url { get; }
    DateTime? CIBuild_Date { get; }
    string Scope_Text { get; }
    string Status_Text { get; }
    int? LastImported_Build_Id { get; }
}
