/*
 * Builds the configuration-file list for one application as a client-side table. The page sends
 * the table its startup arguments: URLs, the application id and permission flags. The table script
 * then loads its rows through an AJAX data URL bound to GetConfigFiles. GetConfigFiles loads
 * files, instances, versions and modified instances in one call and turns each file into a
 * ConfigFileInfo. Each ConfigFileInfo wraps its active instances in ConfigFileInstanceInfo
 * objects. Their per-environment permission checks for the current user decide which links and
 * actions a row offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Diagnostics;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    internal sealed class ConfigFileList : Control
    {
        public int ApplicationId { get; set; }
        public bool ShowDeployables { get; set; }

        /// <summary>
        /// True when the user may edit configuration file instances in at least one environment.
        /// Select is lazy, so Any stops at the first environment that passes. With no environments
        /// the result is false.
        /// </summary>
        private static bool CanCreate(int applicationId) =>
            DB.Environments_GetEnvironments().Select(e => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigurationFile_EditConfigurationFileInstance, null, applicationId, e.Environment_Id)).Any(t => t);

        protected override void OnPreRender(EventArgs e)
        {
            // Registers the framed-dialog client resource before base pre-render, so the page
            // includes it along with the table script.
            this.IncludeClientResourceInPage(Privobex.Web.ClientResources.PrivobexLibWebCR.inedojq_frameddialog);
            base.OnPreRender(e);
        }

        protected override void CreateChildControls()
        {
            // The container starts the client table by calling BmConfigFileList_Init with the
            // arguments built below.
            var c = new KnockoutContainer(this.GetType()) { EntryPoint = "BmConfigFileList_Init" };
            // The lambda receives the container itself, so tableId is the container's client ID.
            // canCreate runs the same environment scan that rows without instances use.
            c.GetInputArguments = ct => new
            {
                applicationId = this.ApplicationId,
                configFilesJsonUrl = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, bool, object>)GetConfigFiles),
                createUrl = CreateOrEditConfigurationFilePage.BuildUrl(this.ApplicationId),
                tableId = ct.ClientID,
                showDeployables = this.ShowDeployables,
                canCreate = CanCreate(this.ApplicationId),
                canCreateFolders = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigurationFile_ManageFolders)
            };
            this.Controls.Add(c);
        }

        [AjaxMethod]
        private static object GetConfigFiles(int applicationId, bool includeInactive)
        {
            var data = DB.ConfigurationFiles_GetConfigurationFiles(applicationId, IncludeInstances_Indicator: Privobex.Data.YNIndicator.Yes, IncludeVersions_Indicator: Privobex.Data.YNIndicator.Yes);

            return new
            {
                totalCount = data.ConfigurationFiles_Extended.Count(),
                configurationFiles = from c in data.ConfigurationFiles_Extended
                                     where includeInactive || c.Active_Indicator
                                     join fileInstances in data.ConfigurationFileInstances_Extended on c.ConfigurationFile_Id equals fileInstances.ConfigurationFile_Id into instanceGroup
                                     join fileVersions in data.ConfigurationFileVersions_Combined on c.ConfigurationFile_Id equals fileVersions.ConfigurationFile_Id into fileVersionGroup
                                     join modifiedInstances in data.ConfigurationFileVersions_ModifiedInstances on c.ConfigurationFile_Id equals modifiedInstances.ConfigurationFile_Id into modifiedVersionsGroup
                                     orderby
                                         c.Active_Indicator descending,
                                         c.ConfigurationFile_Name ?? c.FilePath_Text,
                                         c.Deployable_Name
                                     select new ConfigFileInfo(c, instanceGroup, fileVersionGroup, modifiedVersionsGroup)
            };
        }

        /// <summary>
        /// A null execution id marks a manual deployment; otherwise release and build are shown.
        /// For example, environment Test, release 1.2 and build 5 give "Test - 1.2 Build 5, "
        /// followed by the short date.
        /// </summary>
        private static string GetDeploymentText(ConfigurationFileDeployments_Extended deployment)
        {
            string releaseBuildText = deployment.Execution_Id == null ? ("Manually" + Util.ConcatNE(" by ", deployment.DeployedBy_User_Name)) :
                (deployment.Release_Name + " Build " + deployment.Build_Number);

            return deployment.Environment_Name + " - " + releaseBuildText + ", " + WUtil.FormatUtcDateTime(deployment.DeployedOn_Date, DateTimeFormat.Short);
        }

        /// <summary>
        /// One serialized row of the list; its lower-case public properties are the field names the
        /// client reads.
        /// </summary>
        private sealed class ConfigFileInfo
        {
            private int applicationId;
            public ConfigFileInfo(
                ConfigurationFiles_Extended configFile,
                IEnumerable<ConfigurationFileInstances_Extended> instances,
                IEnumerable<ConfigurationFileVersions_Combined> versions,
                IEnumerable<ConfigurationFileVersions_ModifiedInstances> modifiedInstances)
            {
                this.applicationId = configFile.Application_Id;
                // Maps every instance of the file, active or not, to its environment id. Names
                // must be unique ignoring case, otherwise ToDictionary throws and the whole
                // request fails.
                var instanceIds = instances.ToDictionary(i => i.Instance_Name, i => i.Environment_Id, StringComparer.OrdinalIgnoreCase);

                this.id = configFile.ConfigurationFile_Id;
                this.name = configFile.ConfigurationFile_Name ?? configFile.FilePath_Text;
                this.description = configFile.Description_Text;
                this.active = configFile.Active_Indicator;
                this.deployableName = configFile.Deployable_Name;
                this.deployedDate = WUtil.FormatUtcDateTime(configFile.LatestDeployment_DeployedOn_Date, DateTimeFormat.Short);
                this.deployedServer = configFile.LatestDeployment_Server_Name;

                // Only active instances are kept. Non-templates sort before templates because
                // false orders before true. Then display sequence and name decide the order.
                this.instances = instances
                    .Where(i => i.Active_Indicator)
                    .OrderBy(i => i.Template_Indicator)
                    .ThenBy(i => i.Display_Sequence)
                    .ThenBy(i => i.Instance_Name)
                    .Select(i => new ConfigFileInstanceInfo(i))
                    .ToArray();

                // Newest versions come first and only five are kept. Each version lists the
                // instances that were modified in it.
                this.versions = (
                    from v in versions
                    join m in modifiedInstances on v.Version_Number equals m.Version_Number
                    into versionChanges
                    orderby v.Version_Number descending
                    select new
                    {
                        v.Version_Number,
                        instances = from i in versionChanges
                                    orderby i.Instance_Name
                                    let environmentId = instanceIds.GetValueOrDefault(i.Instance_Name)
                                    let canView = v.Version_Number > 1 && WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigurationFile_ViewConfigurationFileInstanceVersion, null, configFile.Application_Id, environmentId)
                                    select new
                                    {
                                        name = i.Instance_Name,
                                        url = canView ? CompareConfigurationFileVersionsPage.BuildUrl(v.ConfigurationFile_Id, i.Instance_Name, i.Version_Number - 1, i.Instance_Name, i.Version_Number) : null
                                    },
                        date = WUtil.FormatUtcDateTime(v.Version_CreatedOn_Date, DateTimeFormat.Default),
                        v.Version_CreatedBy_User_Name
                    }
                    ).Take(5).ToArray();
            }

            public int id { get; }
            public string name { get; }
            public string description { get; }
            public bool active { get; }
            public string deployableName { get; }
            public string deployedDate { get; }
            public string deployedServer { get; }
            public string editUrl => EditConfigurationFilePage.BuildUrl(this.id);
            public string deployUrl => DeployConfigurationFilePage.BuildUrl(this.id);
            public string historyUrl => ConfigurationFileDeploymentHistoryPage.BuildUrl(this.applicationId, this.id);
            /// <summary>
            /// Falls back to "#" when the user may view versions in none of the active instances.
            /// </summary>
            public string versionsUrl => this.instances.Any(i => i.CanView()) ? AllConfigurationFileVersionsPage.BuildUrl(this.applicationId, this.id) : "#";
            public string restoreUrl => RestoreConfigurationFilePage.BuildUrl(this.id);
            public ConfigFileInstanceInfo[] instances { get; }
            public Array versions { get; }

            /// <summary>
            /// Computed on access against the current user. canEdit also holds for a file with no
            /// active instances when the user can create in some environment. Otherwise such a file
            /// would have no editable row at all.
            /// </summary>
            public object permissions
            {
                get
                {
                    return new
                    {
                        canEdit = this.instances.Any(i => i.CanEdit()) || (!this.instances.Any() && CanCreate(this.applicationId)),
                        canDeploy = this.instances.Any(i => i.CanDeploy())
                    };
                }
            }
        }

        /// <summary>
        /// Wraps one instance row. Every check uses the instance's own application and environment,
        /// so permissions differ from one environment to another.
        /// </summary>
        private sealed class ConfigFileInstanceInfo
        {
            private ConfigurationFileInstances_Extended i;

            public ConfigFileInstanceInfo(ConfigurationFileInstances_Extended i)
            {
                this.i = i;
            }

            public string name => this.i.Instance_Name;
            public bool isTemplate => this.i.Template_Indicator;

            public bool CanView()
            {
                return WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigurationFile_ViewConfigurationFileInstanceVersion, null, this.i.Application_Id, this.i.Environment_Id);
            }

            public bool CanEdit()
            {
                return WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigurationFile_EditConfigurationFileInstance, null, this.i.Application_Id, this.i.Environment_Id);
            }

            public bool CanDeploy()
            {
                return WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigurationFile_DeployConfigurationFileInstance, null, this.i.Application_Id, this.i.Environment_Id);
            }
        }
    }
}
