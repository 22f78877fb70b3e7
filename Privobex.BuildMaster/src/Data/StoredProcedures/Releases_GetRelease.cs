using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Releases_GetRelease through <see cref="DB.Releases_GetRelease"/>.
/// </summary>
public sealed class Releases_GetRelease(int? Application_Id, string? Release_Number)
{
    public DB.Outputs.Releases_GetRelease Execute() => DB.Releases_GetRelease(Application_Id, Release_Number);
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
    public DataSet ExecuteDataSet(params string[] tableNames) => ResultForms.Set(this.Execute(), tableNames);
}
