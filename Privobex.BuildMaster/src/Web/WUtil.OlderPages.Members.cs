using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;

namespace Privobex.BuildMaster.Web
{
    // The older pages' helpers, joined to the current data and privilege model.
    public static partial class WUtil
    {
        public static class Applications
        {
            public static bool HasMoreThan1Deployable(int applicationId) => DB.Applications_GetDeployables(applicationId).Count > 1;

            /// <summary>What the application has set up so far: whether it is active and has deployables, pipelines, plans and a release.</summary>
            public static ApplicationHealth GetApplicationHealth(int applicationId)
            {
                var application = DB.Applications_GetApplication(applicationId);
                return new ApplicationHealth(
                    isActive: application != null && application.Active_Indicator,
                    hasDeployable: DB.Applications_GetDeployables(applicationId).Any(),
                    hasActiveWorkflow: PipelineCache.GetPipelinesAccessibleToApplication(new ApplicationId(applicationId)).Any(),
                    hasDeploymentPlans: RaftItems.GetItems(new ApplicationId(applicationId), RaftItemType.Plan, RaftItemType.DeploymentPlan).Any(),
                    hasRelease: DB.Releases_GetReleases(applicationId, Release_Count: 1).Any()
                );
            }
        }

        public sealed class ApplicationHealth
        {
            internal ApplicationHealth(bool isActive, bool hasDeployable, bool hasActiveWorkflow, bool hasDeploymentPlans, bool hasRelease)
            {
                this.IsActive = isActive;
                this.HasDeployable = hasDeployable;
                this.HasActiveWorkflow = hasActiveWorkflow;
                this.HasDeploymentPlans = hasDeploymentPlans;
                this.HasRelease = hasRelease;
            }

            public bool IsActive { get; }
            public bool HasDeployable { get; }
            /// <summary>A pipeline (the later name of a workflow) the application can use.</summary>
            public bool HasActiveWorkflow { get; }
            public bool HasDeploymentPlans { get; }
            public bool HasRelease { get; }
        }

        public static class Plans
        {
            /// <summary>The predicate as a list item showing its description.</summary>
            public static Control BuildPredicateDisplayTree(PredicateBase predicate)
            {
                var list = new HtmlGenericControl("ul");
                list.Attributes["class"] = "predicate-tree";
                if (predicate != null)
                {
                    var item = new HtmlGenericControl("li");
                    item.InnerText = predicate.ToString();
                    list.Controls.Add(item);
                }

                return list;
            }

            /// <summary>
            /// Completes the manual action named by the executionPlanActionId argument as done by the user (when it is
            /// assigned to the user or to one of the user's groups), then returns to the page that asked.
            /// </summary>
            public static void ProcessManualAction(HttpContext context)
            {
                int manualActionId = int.Parse(context.Request.QueryString["executionPlanActionId"]);
                var user = WebUserContext.Current.UserInfo;
                StoredProcs.Executions_CompleteManualAction(manualActionId, user.UserName, string.Join(",", user.Groups)).Execute();
                RedirectBack(context);
            }
        }

        public static class Environments
        {
            /// <summary>Brings back the deleted environment named by the environmentId argument, then returns to the page that asked.</summary>
            public static void UndeleteEnvironment(HttpContext context)
            {
                int environmentId = int.Parse(context.Request.QueryString["environmentId"]);
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageEnvironments, environmentId: environmentId);
                DB.Environments_UndeleteEnvironment(environmentId);
                RedirectBack(context);
            }

            /// <summary>Sends the file at the path argument on the server named by the serverId argument, read through its agent.</summary>
            public static async Task DownloadRemoteFile(HttpContext context)
            {
                int serverId = int.Parse(context.Request.QueryString["serverId"]);
                var path = context.Request.QueryString["path"];
                if (string.IsNullOrEmpty(path))
                    throw new HttpException(400, "A path is required.");

                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageServers);

                using var agent = await Factory.CreateAgentAsync(serverId).ConfigureAwait(false);
                var fileOps = await agent.GetServiceAsync<IFileOperationsExecuter>().ConfigureAwait(false);
                using var stream = await fileOps.OpenFileAsync(path, FileMode.Open, FileAccess.Read).ConfigureAwait(false);
                context.Response.ContentType = "application/octet-stream";
                context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + Path.GetFileName(path.Replace('\\', '/')).Replace("\"", string.Empty) + "\"");
                await stream.CopyToAsync(context.Response.OutputStream).ConfigureAwait(false);
            }
        }

        public static class Builds
        {
            /// <summary>Deletes the approval named by the approvalId argument, then returns to the local returnUrl argument.</summary>
            public static void ProcessDeleteApproval(HttpContext context)
            {
                DB.Promotions_DeleteApproval(int.Parse(context.Request.QueryString["approvalId"]));
                RedirectBack(context);
            }

            /// <summary>The artifact download, with the same arguments, at the artifact download handler.</summary>
            public static void DownloadArtifact(HttpContext context) => context.Response.Redirect("/artifacts/download" + context.Request.Url.Query, false);
        }

        private static void RedirectBack(HttpContext context)
        {
            var returnUrl = context.Request.QueryString["returnUrl"];
            if (!IsLocalUrl(returnUrl))
                returnUrl = context.Request.UrlReferrer != null && string.Equals(context.Request.UrlReferrer.Host, context.Request.Url.Host, StringComparison.OrdinalIgnoreCase) ? context.Request.UrlReferrer.PathAndQuery : "/";
            context.Response.Redirect(returnUrl, false);
        }
    }
}
