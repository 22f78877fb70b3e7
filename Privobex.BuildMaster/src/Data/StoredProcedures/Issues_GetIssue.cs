namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Issues_GetIssue through <see cref="DB.Issues_GetIssue"/>.
/// </summary>
public sealed class Issues_GetIssue(int? Application_Id, int? Issue_Id)
{
    /// <summary>
    /// The row, if there is one, as the rows of the result.
    /// </summary>
    public IEnumerable<Tables.Issues_Extended> Execute()
    {
        var row = DB.Issues_GetIssue(Application_Id, Issue_Id);
        return row != null ? [row] : [];
    }
}
