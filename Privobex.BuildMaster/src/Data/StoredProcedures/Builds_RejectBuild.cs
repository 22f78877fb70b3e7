namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Builds_RejectBuild through <see cref="DB.Builds_RejectBuild"/>.
/// </summary>
public sealed class Builds_RejectBuild(int? Build_Id, string Rejection_Notes)
{
    public void Execute() => DB.Builds_RejectBuild(Build_Id, Rejection_Notes);
    public void ExecuteNonQuery() => DB.Builds_RejectBuild(Build_Id, Rejection_Notes);
}
