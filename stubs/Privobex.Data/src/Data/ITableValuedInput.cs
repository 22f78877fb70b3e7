// Replacement for the maker's data library: only the members this product calls.
using Microsoft.Data.SqlClient.Server;

namespace Privobex.Data;

/// <summary>A row of a table-valued argument; it describes itself as a data record.</summary>
public interface ITableValuedInput
{
    SqlDataRecord ToSqlDataRecord();
}
