namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ActionGroups: an action group that one or more deployment plans link, with the columns its
/// readers use.
/// </summary>
public sealed partial class ActionGroups
{
    public int ActionGroup_Id { get; set; }
    public string ActionGroup_Name { get; set; }
    public string ActionGroup_Description { get; set; }
    public int? Server_Id { get; set; }
    public string Server_Variable_Name { get; set; }
    public string Predicate_Configuration { get; set; }
}
