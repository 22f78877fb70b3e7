namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ApplicationGroups_DeleteApplicationGroup through <see cref="DB.ApplicationGroups_DeleteApplicationGroup"/>.
/// </summary>
public sealed class ApplicationGroups_DeleteApplicationGroup(int? ApplicationGroup_Id)
{
    public void Execute() => DB.ApplicationGroups_DeleteApplicationGroup(ApplicationGroup_Id);
    public void ExecuteNonQuery() => DB.ApplicationGroups_DeleteApplicationGroup(ApplicationGroup_Id);
}
