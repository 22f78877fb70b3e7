using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Applications_GetApplications through <see cref="DB.Applications_GetApplications"/>.
/// </summary>
public sealed class Applications_GetApplications(int? Application_Count, YNIndicator? IncludeInactive_Indicator)
{
    public IList<Tables.Applications_Extended> Execute() => DB.Applications_GetApplications(Application_Count, IncludeInactive_Indicator);
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
