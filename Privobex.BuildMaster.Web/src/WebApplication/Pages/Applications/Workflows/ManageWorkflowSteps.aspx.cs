/*
 * Shows a modal listing a workflow's steps in order, each row with links to move the step up or
 * down or delete it. The links point at the static handler ManageWorkflowStep through a delegate
 * URL and carry the workflow id, step sequence, an action code and this page's URL. The handler
 * checks permissions, rejects every active build on the workflow, applies the move or delete, and
 * redirects back. It uses the supplied return URL only if IsLocalUrl accepts it, otherwise the URL
 * from BuildUrl.
 */
using System;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [SecuredTaskRequired(SecuredTask.WorkflowDefinition_Edit)]
    [Tag("workflows")]
    [ApplicationCanonicalUrl("/workflows/manage-steps")]
    [ModalPage]
    [PageTitle("Manage Workflow Steps")]
    internal sealed class ManageWorkflowStepsPage : WorkflowPageBase
    {
        public override ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        /// <summary>
        /// Also used by ManageWorkflowStep as the redirect target when the supplied returnUrl is
        /// not local.
        /// </summary>
        public static string BuildUrl(int applicationId, int workflowId)
        {
            return BuildBaseUrl<ManageWorkflowStepsPage>(applicationId, Arg("WorkflowId", workflowId));
        }

        protected override void CreateChildControls()
        {
            // One call returns two result sets, named here in order so each table can be looked up
            // by name below.
            var dataSet = StoredProcs.Workflows_GetWorkflow(WorkflowId).ExecuteDataSet("Workflows_Extended", "WorkflowSteps_Extended");
            var workflow = dataSet.Tables["Workflows_Extended"].AsStrongTyped<Data.Tables.Workflows_Extended>().FirstOrDefault();
            var workflowSteps = dataSet.Tables["WorkflowSteps_Extended"].AsStrongTyped<Data.Tables.WorkflowSteps_Extended>().ToList();

            // The "Environment" header spans two columns so it covers both the sequence and
            // environment-name cells; the empty third header sits over the action links.
            var table = new BuildMasterStyledTable()
                .AddHeaderRow()
                .AddHeaderCell("Environment")
                .ColSpanLastCell(2)
                .AddHeaderCell();

            // get active builds to see if there are any against this workflow
            bool hasActiveBuilds = StoredProcs.Builds_GetBuilds(workflow.Application_Id, null, BuildStatus.Active, null).ExecuteDataTable().AsStrongTyped<Data.Tables.Builds_Extended>().Where(b => b.Workflow_Id == workflow.Workflow_Id).Any();
            foreach (var step in workflowSteps)
            {
                // add a row
                var row = table.AddRow();

                // add cells
                row.AddCell(step.Step_Sequence.ToString());
                row.AddCell(step.Environment_Name);
                // Each link encodes the action as a single letter (U, D or X) read by
                // ManageWorkflowStep, plus this page's raw URL so the handler can return to this
                // modal. For example, the up link on step 3 sends stepSequence=3&action=U.
                row.AddCell(new ActionButtonContainer(
                                new ImageTextHyperLink
                                {
                                    NavigateUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(ManageWorkflowStep) + string.Format("?workflowId={0}&stepSequence={1}&action=U&returnUrl={2}", step.Workflow_Id, step.Step_Sequence, HttpUtility.UrlEncode(Request.RawUrl)),
                                    ImageUrl = ResolveUrl("~/Resources/Images/Icons/uparrow.svg"),
                                    AlternateText = "Move Step Up"
                                },
                                new Spacer(),
                                new ImageTextHyperLink
                                {
                                    NavigateUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(ManageWorkflowStep) + string.Format("?workflowId={0}&stepSequence={1}&action=D&returnUrl={2}", step.Workflow_Id, step.Step_Sequence, HttpUtility.UrlEncode(Request.RawUrl)),
                                    ImageUrl = ResolveUrl("~/Resources/Images/Icons/downarrow.svg"),
                                    AlternateText = "Move Step Down"
                                },
                                new Spacer(),
                                new ImageTextHyperLink
                                {
                                    NavigateUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(ManageWorkflowStep) + string.Format("?workflowId={0}&stepSequence={1}&action=X&returnUrl={2}", step.Workflow_Id, step.Step_Sequence, HttpUtility.UrlEncode(Request.RawUrl)),
                                    ImageUrl = ResolveUrl("~/Resources/Images/Icons/smalldeleteicon.svg"),
                                    AlternateText = "Delete Step"
                                }
                            ));
            }

            // if there are no workflow steps, message that fact
            if (workflowSteps.Count == 0)
                table.AddRow().AddCell("There are no steps in this workflow.").ColSpanLastCell(4);

            // The alert is always added but shown only when active builds exist; "Done" closes the
            // modal and asks the opener to refresh.
            this.MainContent.Add(
                    new PageHeading { Description = "Define the order of environments used when promoting builds." },
                    new InfoBox
                    {
                        BoxType = InfoBox.InfoBoxTypes.Alert,
                        Visible = hasActiveBuilds,
                        Controls = { new LiteralControl("This workflow is currently in use by an active build. You may still make changes to it, but doing so will <b>reject</b> all active builds.") }
                    },
                    table,
                    new ActionButtonContainer(
                        new ButtonLink { Href = "AddWorkflowStep.aspx?workflowId=" + this.WorkflowId, InnerText = "Add New Step" },
                        new CloseModalButtonLink { InnerText = "Done", TriggerRefresh = true }
                    ));
        }

        /// <summary>
        /// Handles requests to move or delete a workflow step.
        /// </summary>
        /// <param name="context">The current <see cref="HttpContext"/>.</param>
        private static void ManageWorkflowStep(HttpContext context)
        {
            var wfId = 0;
            var sequenceNumber = 0;
            var newSequence = 0;
            var action = string.Empty;

            // int.Parse throws if either value is missing or not numeric, so a malformed link
            // fails before anything is read or changed.
            wfId = int.Parse(context.Request.QueryString["workflowId"]);
            sequenceNumber = int.Parse(context.Request.QueryString["stepSequence"]);
            action = context.Request.QueryString["action"];

            // The handler checks the edit permission itself, and a failing check throws before any
            // data is touched.
            if (!WebUserContext.Current.IsAuthorizedForTask(SecuredTask.WorkflowDefinition_Edit))
                throw new SecurityException();

            var workflow = StoredProcs.Workflows_GetWorkflow(wfId).ExecuteDataRow();

            // if there active builds against this workflow, reject all of them as they cannot be deployed or fully deployed.
            var activeBuilds = StoredProcs.Builds_GetBuilds((int)workflow["Application_Id"], null, BuildStatus.Active, null).ExecuteDataTable().AsStrongTyped<Data.Tables.Builds_Extended>().Where(b => b.Workflow_Id == wfId).ToList();
            // Changing the steps rejects every active build on this workflow, so the user must
            // also hold RejectBuild in the workflow's application; without it the request throws
            // before any build is rejected or any step is changed.
            if (activeBuilds.Count > 0)
            {
                if (!WebUserContext.Current.IsAuthorizedForTaskInApp(SecuredTask.RejectBuild, (int)workflow["Application_Id"]))
                    throw new SecurityException("Workflow has active builds that must be rejected, but user does not have permission to reject a build.");

                // Each build is rejected by its own stored procedure call with a fixed reason.
                foreach (var b in activeBuilds)
                    StoredProcs.Builds_RejectBuild(b.Build_Id, "Rejected due to workflow change.").ExecuteNonQuery();
            }

            switch (action)
            {
                case "U":
                    // Up means one lower sequence number: step 3 becomes 2. The new value is
                    // passed as-is, so step 1 moved up sends 0.
                    newSequence = sequenceNumber - 1;
                    StoredProcs.Workflows_MoveWorkflowStep(wfId, sequenceNumber, newSequence).ExecuteNonQuery();
                    break;
                case "D":
                    // Down means one higher sequence number: step 3 becomes 4, including on the
                    // last step.
                    newSequence = sequenceNumber + 1;
                    StoredProcs.Workflows_MoveWorkflowStep(wfId, sequenceNumber, newSequence).ExecuteNonQuery();
                    break;
                case "X":
                    StoredProcs.Workflows_DeleteStep(wfId, sequenceNumber).ExecuteNonQuery();
                    break;
                default:
                    // Any other action code, including a missing one, throws here.
                    throw new ArgumentOutOfRangeException("Invalid action");
            }

            // An absolute or protocol-relative returnUrl is replaced by this page's own URL for
            // the same workflow.
            var returnUrl = context.Request.QueryString["returnUrl"];
            if (!IsLocalUrl(returnUrl))
                returnUrl = BuildUrl((int)workflow["Application_Id"], wfId);

            context.Response.Redirect(returnUrl);
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            // A second "/" or "\" would make the browser read the rest as a host name, so those
            // are rejected; "/" alone is allowed.
            if (url[0] == '/')
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');

            // The same check is applied one character later for app-relative "~/" paths.
            if (url.Length > 1 && url[0] == '~' && url[1] == '/')
                return url.Length == 2 || (url[2] != '/' && url[2] != '\\');

            return false;
        }
    }
}
