// Replacement for the maker's data library: only the members this product calls.
namespace Privobex.Data;

/// <summary>
/// What a stored procedure call is expected to give back. NonQuery runs the procedure for its
/// effect and output parameters; every other value asks for a reader over its result sets (the
/// spellings are synonyms callers use).
/// </summary>
public enum DatabaseCommandReturnType
{
    NonQuery = 0,
    TableSet = 1,
    SqlDataReader = TableSet,
    MultipleResultSets = TableSet,
    AllRowsForMultipleResultSets = TableSet,
    DataSets = TableSet,
    DataSetOrOutputParameters = TableSet,
    OutputParametersAndMultipleTables = TableSet,
    ResultSetThenOutputArgs = TableSet,
    SprocAndOutputParams = TableSet
}
