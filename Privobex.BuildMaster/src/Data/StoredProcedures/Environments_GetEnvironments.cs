using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Environments_GetEnvironments through <see cref="DB.Environments_GetEnvironments"/>.
/// </summary>
public sealed class Environments_GetEnvironments
{
    public IList<Tables.Environments_Extended> Execute() => DB.Environments_GetEnvironments();
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
