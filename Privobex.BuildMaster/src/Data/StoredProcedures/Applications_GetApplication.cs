using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Applications_GetApplication through <see cref="DB.Applications_GetApplication"/>.
/// </summary>
public sealed class Applications_GetApplication(int? Application_Id, string Application_Name)
{
    /// <summary>
    /// The row, if there is one, as the rows of the result.
    /// </summary>
    public IEnumerable<Tables.Applications_Extended> Execute()
    {
        var row = DB.Applications_GetApplication(Application_Id, Application_Name);
        return row != null ? [row] : [];
    }
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
    /// <summary>The application's row, then its deployables, as the older pages read them.</summary>
    public DataSet ExecuteDataSet(params string[] tableNames)
    {
        var application = this.Execute().ToList();
        var set = new DataSet();
        set.Tables.Add(ResultForms.Table(application, tableNames.ElementAtOrDefault(0)));
        set.Tables.Add(ResultForms.Table(application.Count > 0 ? DB.Applications_GetDeployables(application[0].Application_Id) : [], tableNames.ElementAtOrDefault(1)));
        return set;
    }
}
