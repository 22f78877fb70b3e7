using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Checks if the given cluster node is the primary.
        /// </summary>
        /// <param name="Node_Name">Cluster node name.</param>
        /// <param name="NodeType_Code">Cluster node type code.</param>
        /// <param name="FailOver_Minutes">Fail-over interval, in minutes.</param>
        /// <param name="Primary_Indicator">Output: primary indicator.</param>
        public static System.Nullable<YNIndicator> ClusterNodes_CheckPrimary(string Node_Name, string NodeType_Code, System.Nullable<int> FailOver_Minutes, System.Nullable<Privobex.Data.YNIndicator> Primary_Indicator = null)
        {
            // The primary indicator is both sent and read back; FailOver_Minutes is the interval,
            // in minutes, used when deciding which node is primary.
            return Context.Default.ClusterNodes_CheckPrimary(Node_Name, NodeType_Code, FailOver_Minutes, Primary_Indicator);
        }
        /// <summary>
        /// Checks if the given cluster node is the primary.
        /// </summary>
        /// <param name="Node_Name">Cluster node name.</param>
        /// <param name="NodeType_Code">Cluster node type code.</param>
        /// <param name="FailOver_Minutes">Fail-over interval, in minutes.</param>
        /// <param name="Primary_Indicator">Output: primary indicator.</param>
        public static System.Threading.Tasks.Task<System.Nullable<YNIndicator>> ClusterNodes_CheckPrimaryAsync(string Node_Name, string NodeType_Code, System.Nullable<int> FailOver_Minutes, System.Nullable<Privobex.Data.YNIndicator> Primary_Indicator = null)
        {
            // Every node that polls this needs the same FailOver_Minutes, or nodes may disagree
            // about which one is primary.
            return Context.Default.ClusterNodes_CheckPrimaryAsync(Node_Name, NodeType_Code, FailOver_Minutes, Primary_Indicator);
        }
        /// <summary>
        /// Creates or updates a cluster node.
        /// </summary>
        /// <param name="Node_Name">Cluster node name.</param>
        /// <param name="NodeType_Code">Cluster node type code.</param>
        /// <param name="Node_Configuration">Node configuration.</param>
        /// <param name="ClusterNode_Id">Item ID.</param>
        public static System.Nullable<int> ClusterNodes_CreateOrUpdate(string Node_Name, string NodeType_Code, string Node_Configuration, System.Nullable<int> ClusterNode_Id = null)
        {
            // Leaving ClusterNode_Id null creates a node; the returned ID identifies the row that
            // was created or updated.
            return Context.Default.ClusterNodes_CreateOrUpdate(Node_Name, NodeType_Code, Node_Configuration, ClusterNode_Id);
        }
        /// <summary>
        /// Creates or updates a cluster node.
        /// </summary>
        /// <param name="Node_Name">Cluster node name.</param>
        /// <param name="NodeType_Code">Cluster node type code.</param>
        /// <param name="Node_Configuration">Node configuration.</param>
        /// <param name="ClusterNode_Id">Item ID.</param>
        public static System.Threading.Tasks.Task<System.Nullable<int>> ClusterNodes_CreateOrUpdateAsync(string Node_Name, string NodeType_Code, string Node_Configuration, System.Nullable<int> ClusterNode_Id = null)
        {
            // The async overload has the same defaults and argument order as the synchronous one.
            return Context.Default.ClusterNodes_CreateOrUpdateAsync(Node_Name, NodeType_Code, Node_Configuration, ClusterNode_Id);
        }
        /// <summary>
        /// Deletes a cluster node
        /// </summary>
        /// <param name="Node_Name">Cluster node name.</param>
        /// <param name="NodeType_Code">Cluster node type code.</param>
        public static void ClusterNodes_DeleteNode(string Node_Name, string NodeType_Code)
        {
            // A node is deleted by its name and type code, not by its ID, so both must match the
            // values it was registered with.
            Context.Default.ClusterNodes_DeleteNode(Node_Name, NodeType_Code);
        }
        /// <summary>
        /// Deletes a cluster node
        /// </summary>
        /// <param name="Node_Name">Cluster node name.</param>
        /// <param name="NodeType_Code">Cluster node type code.</param>
        public static System.Threading.Tasks.Task ClusterNodes_DeleteNodeAsync(string Node_Name, string NodeType_Code)
        {
            // The task is returned unawaited, so deletion errors only surface when the caller
            // awaits it.
            return Context.Default.ClusterNodes_DeleteNodeAsync(Node_Name, NodeType_Code);
        }
        /// <summary>
        /// Retrieves all cluster nodes.
        /// </summary>
        /// <param name="NodeType_Code">Cluster node type code.</param>
        public static System.Collections.Generic.IList<Tables.ClusterNodes> ClusterNodes_GetNodes(string NodeType_Code = null)
        {
            // A null NodeType_Code is passed through unchanged, and ToList reads every returned
            // node before returning.
            return System.Linq.Enumerable.ToList(Context.Default.ClusterNodes_GetNodes(NodeType_Code));
        }
        /// <summary>
        /// Retrieves all cluster nodes.
        /// </summary>
        /// <param name="NodeType_Code">Cluster node type code.</param>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ClusterNodes>> ClusterNodes_GetNodesAsync(string NodeType_Code = null)
        {
            // This delegates to the async context call with the same optional type filter.
            return Context.Default.ClusterNodes_GetNodesAsync(NodeType_Code);
        }
        /// <summary>
        /// Reassigns stale jobs.
        /// </summary>
        public static void ClusterNodes_ReassignStaleJobs()
        {
            // There are no parameters, so what counts as stale is decided entirely inside the
            // procedure.
            Context.Default.ClusterNodes_ReassignStaleJobs();
        }
        /// <summary>
        /// Reassigns stale jobs.
        /// </summary>
        public static System.Threading.Tasks.Task ClusterNodes_ReassignStaleJobsAsync()
        {
            // The task is returned directly; the caller must await it to observe completion or
            // failure.
            return Context.Default.ClusterNodes_ReassignStaleJobsAsync();
        }
    }
}
