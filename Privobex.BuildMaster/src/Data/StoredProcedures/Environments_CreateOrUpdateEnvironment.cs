namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Environments_CreateOrUpdateEnvironment through <see cref="DB.Environments_CreateOrUpdateEnvironment"/>.
/// </summary>
public sealed class Environments_CreateOrUpdateEnvironment(string Environment_Name, string ServerIds_Csv, int? Parent_Environment_Id, int? Display_Sequence, int? Environment_Id)
{
    /// <summary>
    /// Runs the procedure and returns the value of its output parameter.
    /// </summary>
    public int? Execute() => DB.Environments_CreateOrUpdateEnvironment(Environment_Name, ServerIds_Csv, Parent_Environment_Id, Display_Sequence, Environment_Id);
    public void ExecuteNonQuery() => DB.Environments_CreateOrUpdateEnvironment(Environment_Name, ServerIds_Csv, Parent_Environment_Id, Display_Sequence, Environment_Id);
}
