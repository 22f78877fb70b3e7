/*
 * Read-only values a predicate editor receives: the application and deployable ids, an optional
 * environment id, and the plan action group.
 */
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    public interface IPredicateEditorContext
    {
        int ApplicationId { get; }
        int? EnvironmentId { get; }
        int? PlanActionGroupId { get; }
        int DeployableId { get; }
        DeploymentPlanActionGroups_Extended PlanActionGroup { get; }
    }
}
