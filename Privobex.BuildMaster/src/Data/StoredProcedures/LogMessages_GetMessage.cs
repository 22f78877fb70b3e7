using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs LogMessages_GetMessage through <see cref="DB.LogMessages_GetMessage"/>.
/// </summary>
public sealed class LogMessages_GetMessage(int? LogMessage_Id)
{
    /// <summary>
    /// The row, if there is one, as the rows of the result.
    /// </summary>
    public IEnumerable<Tables.LogMessages_Extended> Execute()
    {
        var row = DB.LogMessages_GetMessage(LogMessage_Id);
        return row != null ? [row] : [];
    }
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
}
