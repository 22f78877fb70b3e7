using System;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// The plan's latest version and its environment's name, as the plan overview pages list them.
/// </summary>
public sealed partial class Plans_Extended
{
    public string Environment_Name { get; set; }
    public int? PlanVersion_Id { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime? ModifiedOn_Date { get; set; }
}
