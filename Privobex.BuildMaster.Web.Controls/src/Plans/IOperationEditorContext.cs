/*
 * What an operation editor knows of its surroundings, namely the application, plan, raft, plan
 * name and plan type, any of which may be absent.
 */
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.BuildMaster.Web.Controls.Plans
{
    public interface IOperationEditorContext
    {
        int? ApplicationId { get; }
        int? PlanId { get; }
        int? RaftId { get; }
        string PlanName { get; }
        RaftItemType? PlanType { get; }
    }
}
