using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.AdminEdit
{
    /// <summary>
    /// The data methods the admin edit pickers call from their scripts; each asks for global administration
    /// (uploading asks for Administer, as its page does).
    /// </summary>
    internal static class AjaxMethods
    {
        public static object Urls => new
        {
            getReleases = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, object>)GetReleases),
            getBuilds = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, string, object>)GetBuilds),
            getArtifacts = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, object>)GetArtifacts),
            getExecution = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, object>)GetExecution),
            getConfigurationFiles = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, object>)GetConfigurationFiles),
            getConfigurationFileInstances = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, object>)GetConfigurationFileInstances),
            changeReleaseStatus = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, string, string, object>)ChangeReleaseStatus),
            changeBuildStatus = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, string, object>)ChangeBuildStatus),
            changeExecutionStatus = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, string, object>)ChangeExecutionStatus),
            purgeRelease = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, string, object>)PurgeRelease),
            purgeBuild = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, object>)PurgeBuild),
            purgeArtifact = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, string, object>)PurgeArtifact),
            purgeConfigurationFile = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, object>)PurgeConfigurationFile),
            purgeConfigurationFileInstance = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, string, object>)PurgeConfigurationFileInstance)
        };

        public static object GetReleases(int applicationId)
        {
            ValidateBuildsAccess();
            return DB.Releases_GetReleases(applicationId).Select(r => new { number = r.Release_Number, status = r.ReleaseStatus_Name }).ToList();
        }
        public static object GetBuilds(int applicationId, string releaseNumber)
        {
            ValidateBuildsAccess();
            return DB.Builds_GetBuilds(applicationId, releaseNumber).Select(b => new { id = b.Build_Id, number = b.Build_Number, status = b.BuildStatus_Name }).ToList();
        }
        public static object GetArtifacts(int buildId)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            return DB.Artifacts_GetArtifactsForBuild(buildId).Select(a => a.Artifact_Name).ToList();
        }
        public static object GetExecution(int executionId)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            var execution = DB.Executions_GetExecution(executionId);
            if (execution == null)
                return null;
            return new { id = execution.Execution_Id, application = execution.Application_Name, release = execution.Release_Number, build = execution.Build_Number, status = execution.ExecutionStatus_Code, runState = execution.ExecutionRunState_Code };
        }
        public static object GetConfigurationFiles(int applicationId)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            return DB.ConfigurationFiles_GetConfigurationFiles(applicationId).ConfigurationFiles_Extended.Select(f => new { id = f.ConfigurationFile_Id, name = f.ConfigurationFile_Name }).ToList();
        }
        public static object GetConfigurationFileInstances(int configurationFileId)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            return DB.ConfigurationFiles_GetConfigurationFileInstances().Where(i => i.ConfigurationFile_Id == configurationFileId).Select(i => i.Instance_Name).ToList();
        }

        public static object ChangeReleaseStatus(int applicationId, string releaseNumber, string status)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            ReleaseStatus.Validate(status);
            DB.AdminEdit_UpdateReleaseStatus(applicationId, releaseNumber, status);
            return true;
        }
        public static object ChangeBuildStatus(int buildId, string status)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            BuildStatus.Validate(status);
            DB.AdminEdit_UpdateBuildStatus(buildId, status);
            return true;
        }
        public static object ChangeExecutionStatus(int executionId, string status)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            ExecutionStatus.Validate(status);
            DB.AdminEdit_UpdateExecutionStatus(executionId, status);
            return true;
        }
        public static object PurgeRelease(int applicationId, string releaseNumber)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            DB.Releases_PurgeReleaseData(applicationId, releaseNumber);
            return true;
        }
        public static object PurgeBuild(int buildId)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            DB.Builds_PurgeBuildData(buildId);
            return true;
        }
        public static object PurgeArtifact(int buildId, string artifactName)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            DB.AdminEdit_PurgeArtifact(buildId, artifactName);
            return true;
        }
        public static object PurgeConfigurationFile(int configurationFileId)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            DB.ConfigurationFiles_PurgeConfigurationFile(configurationFileId);
            return true;
        }
        public static object PurgeConfigurationFileInstance(int configurationFileId, string instanceName)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
            DB.ConfigurationFiles_PurgeConfigurationFileInstance(configurationFileId, instanceName, YNIndicator.No);
            return true;
        }

        /// <summary>Picking a release or build: the upload picker asks for Administer, the others for global administration.</summary>
        private static void ValidateBuildsAccess()
        {
            if (!WebUserContext.CanPerformTask(SecuredTask.Administer))
                WebUserContext.ValidatePrivileges(SecuredTask.Manage_GlobalAdministration);
        }
    }
}
