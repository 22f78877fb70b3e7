/*
 * Names the navigation targets of an application's pages, grouped by area prefix such as Builds,
 * DeploymentPlans or Databases.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

using Privobex.Web.Controls;

using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls.Promotions;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public enum ApplicationNavigationLinkRefs
    {
        /// <summary>
        /// Values number from 0 in declaration order, so inserting a member shifts the numbers of
        /// every member after it.
        /// </summary>
        Overview,

        Builds_NewBuild,
        Builds_Build_INDEX,
        Builds_Release_INDEX,
        Builds_AutomaticBuild,
        Builds_ReleaseHistory,
        Builds_CreateRelease,

        DeploymentPlans_Environment_INDEX,
        DeploymentPlans_DeploymentHistory,

        Workflows_ManageDeploymentWorkflows,
        Workflows_PromotionChecklists,

        ConfigurationManagement_ManageConfigurationFiles,
        ConfigurationManagement_ConfigurationFileHistory,
        ConfigurationManagement_ChangeControls,
        ConfigurationManagement_ChangeControlHistory,

        Databases_ChangeScripts,
        Databases_ChangeScriptsHistory,
        Databases_DatabaseConnections,

        Settings,
        Settings_Variables,
        Settings_IssueTracker,
        Settings_Deployables,

        /// <summary>
        /// The explicit -1 keeps NONE outside the 0-based sequence of the other members.
        /// </summary>
        NONE = -1
    }
}
