namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Issues_CloseIssue through <see cref="DB.Issues_CloseIssue"/>.
/// </summary>
public sealed class Issues_CloseIssue(int? Application_Id, int? Issue_Id)
{
    public void Execute() => DB.Issues_CloseIssue(Application_Id, Issue_Id);
    public void ExecuteNonQuery() => DB.Issues_CloseIssue(Application_Id, Issue_Id);
}
