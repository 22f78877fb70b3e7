namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Environments_DeleteEnvironment through <see cref="DB.Environments_DeleteEnvironment"/>.
/// </summary>
public sealed class Environments_DeleteEnvironment(int? Environment_Id)
{
    public void Execute() => DB.Environments_DeleteEnvironment(Environment_Id);
    public void ExecuteNonQuery() => DB.Environments_DeleteEnvironment(Environment_Id);
}
