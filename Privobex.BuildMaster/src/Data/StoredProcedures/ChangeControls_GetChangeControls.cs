using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ChangeControls_GetChangeControls through <see cref="DB.ChangeControls_GetChangeControls"/>: the change
/// controls of a release; with finishedOnlyIndicator Y, only those no longer active.
/// </summary>
public sealed class ChangeControls_GetChangeControls(int? applicationId, string releaseNumber, string finishedOnlyIndicator)
{
    public IList<Tables.ChangeControls_Extended> Execute()
        => DB.ChangeControls_GetChangeControls(applicationId, releaseNumber, finishedOnlyIndicator == Domains.YN.Yes ? YNIndicator.No : null, null).ChangeControls_Extended;

    /// <summary>The change controls as one table, named by the first of <paramref name="tableNames"/>.</summary>
    public DataSet ExecuteDataSet(params string[] tableNames)
    {
        var table = ResultForms.Table(this.Execute());
        if (tableNames.Length > 0)
            table.TableName = tableNames[0];
        var set = new DataSet();
        set.Tables.Add(table);
        return set;
    }
}
