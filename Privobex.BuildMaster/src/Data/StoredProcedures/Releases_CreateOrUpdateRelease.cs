namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Releases_CreateOrUpdateRelease through <see cref="DB.Releases_CreateOrUpdateRelease"/>.
/// </summary>
public sealed class Releases_CreateOrUpdateRelease(int? Application_Id, string? Release_Number, string? Pipeline_Name, string? Release_Name)
{
    public void Execute() => DB.Releases_CreateOrUpdateRelease(Application_Id, Release_Number, Pipeline_Name, Release_Name);
    public void ExecuteNonQuery() => DB.Releases_CreateOrUpdateRelease(Application_Id, Release_Number, Pipeline_Name, Release_Name);
}
