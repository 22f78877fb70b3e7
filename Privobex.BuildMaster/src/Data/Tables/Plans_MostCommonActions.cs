namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Plans_GetMostCommonActions: an action type and how many actions of the plans have it.
/// </summary>
public sealed partial class Plans_MostCommonActions
{
    public string Action_Type { get; set; }
    public int Action_Count { get; set; }
}
