using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Roles
{
    public string Role_Description { get; set; }

    /// <summary>Whether every task of the role can be scoped to an application (the schema keeps scoping per task).</summary>
    public bool? Application_Scopeable_Indicator => this.TasksScopeable(t => t.Application_Scopeable_Indicator);
    /// <summary>Whether every task of the role can be scoped to an environment.</summary>
    public bool? Environment_Scopeable_Indicator => this.TasksScopeable(t => t.Environment_Scopeable_Indicator);

    private bool TasksScopeable(Func<Tasks, YNIndicator> scopeable)
    {
        var taskIds = new HashSet<int>(DB.Security_GetRoleTasks(this.Role_Id).Select(t => t.Task_Id));
        return DB.Security_GetTasks().Where(t => taskIds.Contains(t.Task_Id)).All(t => scopeable(t) == YNIndicator.Yes);
    }
}
