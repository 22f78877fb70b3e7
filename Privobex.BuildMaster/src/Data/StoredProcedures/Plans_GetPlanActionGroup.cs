using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Plans_GetPlanActionGroup by name: the plan's action group, then its actions.
/// </summary>
public sealed class Plans_GetPlanActionGroup(int? PlanActionGroup_Id)
    : StoredProcedure("Plans_GetPlanActionGroup", Arg.Int("@PlanActionGroup_Id", PlanActionGroup_Id))
{
    public new Plans_GetPlanActionGroup_Output Execute() => this.ReadSets(r => new Plans_GetPlanActionGroup_Output
    {
        PlanActionGroups_Extended = DatabaseContext.ReadAndAdvance<Tables.PlanActionGroups_Extended>(r),
        PlanActions_Extended = DatabaseContext.ReadAndAdvance<Tables.PlanActions_Extended>(r)
    });

    public sealed class Plans_GetPlanActionGroup_Output
    {
        public IList<Tables.PlanActionGroups_Extended> PlanActionGroups_Extended { get; init; }
        public IList<Tables.PlanActions_Extended> PlanActions_Extended { get; init; }
    }
}
