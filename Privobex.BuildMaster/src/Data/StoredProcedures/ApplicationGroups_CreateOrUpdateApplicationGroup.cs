namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ApplicationGroups_CreateOrUpdateApplicationGroup through <see cref="DB.ApplicationGroups_CreateOrUpdateApplicationGroup"/>.
/// </summary>
public sealed class ApplicationGroups_CreateOrUpdateApplicationGroup(int? ApplicationGroup_Id, string ApplicationGroup_Name, string ApplicationGroup_Description, int? Parent_ApplicationGroup_Id)
{
    /// <summary>
    /// Runs the procedure and returns the value of its output parameter.
    /// </summary>
    public int? Execute() => DB.ApplicationGroups_CreateOrUpdateApplicationGroup(ApplicationGroup_Id, ApplicationGroup_Name, ApplicationGroup_Description, Parent_ApplicationGroup_Id);
    public void ExecuteNonQuery() => DB.ApplicationGroups_CreateOrUpdateApplicationGroup(ApplicationGroup_Id, ApplicationGroup_Name, ApplicationGroup_Description, Parent_ApplicationGroup_Id);
}
