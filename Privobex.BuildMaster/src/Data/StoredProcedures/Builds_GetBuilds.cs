using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Builds_GetBuilds through <see cref="DB.Builds_GetBuilds"/>.
/// </summary>
public sealed class Builds_GetBuilds(int? Application_Id, string Release_Number, string BuildStatus_Name, int? Build_Count)
{
    public IList<Tables.Builds_Extended> Execute() => DB.Builds_GetBuilds(Application_Id, Release_Number, BuildStatus_Name, Build_Count);
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
