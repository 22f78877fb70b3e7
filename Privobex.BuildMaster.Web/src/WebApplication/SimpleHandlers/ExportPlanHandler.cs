/*
 * Sends a deployment plan as a downloadable XML attachment. It reads the plan id from the query
 * string, requires the plan-editing permission, picks a file name from the plan's application
 * data, and has the plan exporter write straight into the response. If anything fails, the error
 * path first wipes any partly written body and headers.
 */
using System;
using System.Linq;
using System.Security;
using System.Web;
using System.Xml;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    [CanonicalUrl("/plans/export")]
    internal sealed class ExportPlanHandler : SimpleHandler
    {
        /// <summary>
        /// A null optional id becomes an empty value. For example, BuildUrl(5) gives
        /// "/plans/export?deploymentPlanId=5&amp;workflowId=&amp;environmentId=".
        /// </summary>
        public static string BuildUrl(int deploymentPlanId, int? workflowId = null, int? environmentId = null)
        {
            return $"/plans/export?deploymentPlanId={deploymentPlanId}&workflowId={workflowId}&environmentId={environmentId}";
        }

        /// <summary>
        /// ProcessRequest may already have set the attachment header and XML content type before
        /// the export throws. Clearing the headers keeps the error from being delivered as a file
        /// download.
        /// </summary>
        protected override void ProcessError(HttpContext context, Exception ex)
        {
            context.Response.Clear();
            context.Response.ClearHeaders();
            base.ProcessError(context, ex);
        }

        protected override void ProcessRequest(HttpContext context)
        {
            // int.Parse throws on a missing or non-numeric plan id, and that error is handled by
            // ProcessError. The two optional ids are nullable.
            var deploymentPlanId = int.Parse(context.Request.QueryString["deploymentPlanId"]);
            var workflowId = AH.ParseInt(context.Request.QueryString["workflowId"]);
            var environmentId = AH.ParseInt(context.Request.QueryString["environmentId"]);

            if (workflowId != null && environmentId != null)
                throw new NotImplementedException();

            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plans_EditPlans))
                throw new SecurityException();

            string fileName;
            var ctx = DB.Plans_GetDeploymentPlan(Plan_Id: deploymentPlanId);
            // Take(2) is enough to tell exactly one application plan from none or several without
            // counting them all. One match gives "App_Env_DeploymentPlan.bmxplan". Any other count
            // falls back to the plan's own name.
            if (ctx.ApplicationDeploymentPlans.Take(2).Count() == 1)
            {
                var plan = ctx.ApplicationDeploymentPlans.First();
                fileName = string.Format("{0}_{1}_DeploymentPlan.bmxplan", plan.Application_Name, plan.Environment_Name);
            }
            else
            {
                var planName = ctx.DeploymentPlans.First().DeploymentPlan_Name;
                fileName = string.Format("{0}_DeploymentPlan.bmxplan", planName);
            }

            // CloseOutput is false, so disposing the writer leaves the response writer open. That
            // writer is closed explicitly only after the export has been written.
            var settings = new XmlWriterSettings { CloseOutput = false, Indent = true };
            using (var writer = XmlWriter.Create(context.Response.Output, settings))
            {
                // Clear drops anything already buffered, so the body contains nothing but the XML.
                context.Response.Clear();
                context.Response.AddHeader("Content-Disposition", $"attachment; filename=\"{fileName}\"");
                context.Response.ContentType = "text/xml";
                Util.Plans.ExportToXml(deploymentPlanId, writer);
                context.Response.Output.Close();
            }
        }
    }
}
