using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older spelling of an event's details: runs Events_GetEventOccurrence through <see cref="DB.Events_GetEventOccurrence"/>.
/// </summary>
public sealed class Events_GetEventOccurence(int? EventOccurence_Id)
{
    public DB.Outputs.Events_GetEventOccurrence Execute() => DB.Events_GetEventOccurrence(EventOccurence_Id);
    public DataSet ExecuteDataSet(params string[] tableNames) => ResultForms.Set(this.Execute(), tableNames);
}
