/*
 * A modal administration page, restricted to the variables-manage task, that reads seven optional
 * query-string arguments naming a scope (application, environment, server, application group,
 * deployable, release, build) and offers a static method that builds its URL from the same seven
 * values.
 */
using System;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using Privobex.BuildMaster.Web.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    [CanonicalUrl("/administration/variables/set-values")]
    [ModalPage]
    [SecuredTaskRequired(SecuredTask.VariablesManage)]
    [Privobex.Documentation.Tag("variables")]
    internal sealed class SetVariableValuesPage : BuildMasterPage, IScopedByApplication, IScopedByEnvironment
    {
        public SetVariableValuesPage()
        {
            this.Title = "Set Variable Values";
        }

        /// <summary>
        /// Every scope argument is optional, so the page binds whatever subset the URL carries and
        /// leaves the rest null.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationGroupId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? DeployableId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string BuildNumber { get; set; }

        public static string BuildUrl(int? applicationId = null, int? environmentId = null, int? serverId = null, int? applicationGroupId = null, int? deployableId = null, string releaseNumber = null, string buildNumber = null)
        {
            // Each Arg name matches a property name, so values written here bind back to those
            // properties; for example, BuildUrl(applicationId: 3) passes 3 for ApplicationId and
            // null for the other six.
            return BuildMasterPage.BuildBaseUrl<SetVariableValuesPage>(Arg("ApplicationId", applicationId), Arg("EnvironmentId", environmentId), Arg("ServerId", serverId), Arg("ApplicationGroupId", applicationGroupId), Arg("DeployableId", deployableId), Arg("ReleaseNumber", releaseNumber), Arg("BuildNumber", buildNumber));
        }

        protected override void CreateChildControls()
        {
        }
    }
}
