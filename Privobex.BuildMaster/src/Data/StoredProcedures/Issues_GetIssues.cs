namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Issues_GetIssues through <see cref="DB.Issues_GetIssues"/>.
/// </summary>
public sealed class Issues_GetIssues(int? Application_Id, int? Release_Id)
{
    public IList<Tables.Issues_Extended> Execute() => DB.Issues_GetIssues(Application_Id, Release_Id);
    public IEnumerable<Tables.Issues_Extended> Enumerate() => this.Execute();
}
