namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Security_CreateOrUpdateRole through <see cref="DB.Security_CreateOrUpdateRole"/>.
/// </summary>
public sealed class Security_CreateOrUpdateRole(int? Role_Id, string Role_Name, string Role_Description, string Tasks_Csv)
{
    /// <summary>
    /// Runs the procedure and returns the value of its output parameter.
    /// </summary>
    public int? Execute() => DB.Security_CreateOrUpdateRole(Role_Id, Role_Name, Role_Description, Tasks_Csv);
    public void ExecuteNonQuery() => DB.Security_CreateOrUpdateRole(Role_Id, Role_Name, Role_Description, Tasks_Csv);
}
