using Privobex.Extensibility.RaftRepositories;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.DP
{
    /// <summary>
    /// Contains context information for an operation editor.
    /// </summary>
    public interface IOperationEditorContext
    {
        /// <summary>
        /// Gets the project identifier.
        /// </summary>
        int? ProjectId { get; }
        /// <summary>
        /// Gets the plan identifier.
        /// </summary>
        int? PlanId { get; }
        /// <summary>
        /// Gets the Raft identifier.
        /// </summary>
        int? RaftId { get; }
        /// <summary>
        /// Gets the name of the plan that is being edited.
        /// </summary>
        string PlanName { get; }
        /// <summary>
        /// Gets the type of plan that is being edited.
        /// </summary>
        RaftItemType? PlanType { get; }
    }
}
