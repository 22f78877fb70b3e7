namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Issues_ReopenIssue through <see cref="DB.Issues_ReopenIssue"/>.
/// </summary>
public sealed class Issues_ReopenIssue(int? Application_Id, int? Issue_Id)
{
    public void Execute() => DB.Issues_ReopenIssue(Application_Id, Issue_Id);
    public void ExecuteNonQuery() => DB.Issues_ReopenIssue(Application_Id, Issue_Id);
}
