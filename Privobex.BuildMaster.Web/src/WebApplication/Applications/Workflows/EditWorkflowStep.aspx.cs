/*
 * Shows and edits one workflow step, chosen by the workflowId and environmentId query values. On
 * Load it reads the step row, then builds an overview table with links to the previous and next
 * steps and the deployment plan, a table of approval requirements with edit, move and delete
 * links, a table of promotion requirements, and a recipe picker. The move and delete links lead to
 * static handlers reached through delegate URLs. Each handler runs one stored procedure from query
 * values and then redirects to a return URL filtered by GetLocalReturnUrl. The workflow record is
 * loaded lazily at most once per page instance and is shared by the title, ApplicationId and
 * several child controls.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Environments;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web;
using Privobex.Web.Controls.ExactElements;
using System.Data;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Extensibility.Recipes;
using CustomEditorAttribute = Privobex.BuildMaster.Web.Controls.CustomEditorAttribute;
using ModalHyperLink = Privobex.BuildMaster.Web.Controls.ModalHyperLink;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Workflows
{
    [Tag("workflows")]
    public class EditWorkflowStep : HereticalPageBase
    {
        /// <summary>
        /// Loaded on first access to Value, which ApplicationId also triggers, so the workflow
        /// query runs at most once per page instance.
        /// </summary>
        private Lazy<Workflows_Extended> getWorkflow;
        /// <summary>
        /// Filled at the start of Load and read by column name for the rest of Load; it stays null
        /// until then.
        /// </summary>
        private DataRow workflowStep;

        protected BuildMasterStyledTable tblOverview;
        protected BuildMasterStyledTable tblApprovalRequirements;
        protected UpgradeOverview ctlLicensing;
        protected BuildMasterStyledTable tblPromotionRequirements;
        protected HtmlGenericControl ctlRecipes;

        public EditWorkflowStep()
        {
            // Only the query is built here; WorkflowId is parsed when Value is first read. First()
            // throws if the procedure returns no workflow row.
            this.getWorkflow = new Lazy<Workflows_Extended>(() => StoredProcs.Workflows_GetWorkflow(this.WorkflowId).Execute().Workflows_Extended.First());
            this.Init += new EventHandler(this.EditWorkflowStep_Init);
            this.Load += new EventHandler(this.EditWorkflowStep_Load);
        }

        private int WorkflowId
        {
            // Parsed from the query string on every access rather than cached.
            get { return this.parseQueryStringId("workflowId", true); }
        }

        public override int ApplicationId
        {
            // Taken from the stored workflow, not from the query string, so every read goes
            // through the lazy workflow load.
            get { return this.getWorkflow.Value.Application_Id; }
        }

        protected override int EnvironmentId
        {
            get { return this.parseQueryStringId("environmentId", true); }
        }

        private void EditWorkflowStep_Init(object sender, EventArgs e)
        {
            // Set during Init so the feature code is in place before Load adds the promotion table
            // to ControlsToHide.
            this.ctlLicensing.PlusFeatureCode = UpgradeCodes.PromotionRequirements;
        }

        private void EditWorkflowStep_Load(object sender, EventArgs e)
        {
            // A single row carrying the step, its environment and its neighbouring steps; later
            // code reads its columns by name.
            this.workflowStep = StoredProcs.Workflows_GetWorkflowStep(WorkflowId, EnvironmentId).ExecuteDataRow();

            this.Title = string.Format("{0} {1} Workflow: {2}", this.getWorkflow.Value.Single_Application_Name, workflowStep["Workflow_Name"], workflowStep["Environment_Name"]);

            // The as cast turns a DBNull plan id into null, so a step with no plan still makes the
            // call with a null id.
            var plans = StoredProcs.Plans_GetDeploymentPlan(workflowStep["DeploymentPlan_Id"] as int?).Execute();
            // Header text falls back in three stages: the plan name, then "Application:
            // Environment" from the first application plan row, then the workflow's application
            // name with this step's environment. For example, no plan rows and an application plan
            // row of Web and Prod gives "Web: Prod".
            string modalHeaderText = plans.DeploymentPlans.Select(p => p.DeploymentPlan_Name).FirstOrDefault()
                ?? plans.ApplicationDeploymentPlans.Select(a => string.Format("{0}: {1}", a.Application_Name, a.Environment_Name)).FirstOrDefault()
                ?? string.Format("{0}: {1}", this.getWorkflow.Value.Single_Application_Name, workflowStep["Environment_Name"]);

            // Each AddRow starts a new row and each AddCell appends to it. The previous and next
            // cells become links that reopen this page for the neighbouring environment, or show
            // N/A when that id is DBNull. The cast to Control lets both branches of the
            // conditional share one type. The change link requires both WorkflowsManage and
            // PlansManage.
            this.tblOverview.AddRow().AddCell(new LiteralControl("Workflow")).AddCell(new HtmlEncodedLiteral(workflowStep["Workflow_Name"].ToString()))
                .AddRow().AddCell(new LiteralControl("Previous Step"))
                .AddCell(!workflowStep["Previous_Environment_Id"].Equals(DBNull.Value) ? new ImageTextHyperLink() { Text = string.Format("{0}. {1}", workflowStep["Previous_Step_Sequence"], workflowStep["Previous_Environment_Name"]), NavigateUrl = string.Format("EditWorkflowStep.aspx?workflowId={0}&environmentId={1}", this.WorkflowId, workflowStep["Previous_Environment_Id"]) } : (Control)new LiteralControl("<i>N/A</i>"))
                .AddRow().AddCell(new LiteralControl("This Step"))
                .AddCell(new HtmlEncodedLiteral(string.Format("{0}. {1}", workflowStep["Step_Sequence"], workflowStep["Environment_Name"])))
                .AddRow().AddCell(new LiteralControl("Next Step"))
                .AddCell(!workflowStep["Next_Environment_Id"].Equals(DBNull.Value) ? new ImageTextHyperLink() { Text = string.Format("{0}. {1}", workflowStep["Next_Step_Sequence"], workflowStep["Next_Environment_Name"]), NavigateUrl = string.Format("EditWorkflowStep.aspx?workflowId={0}&environmentId={1}", this.WorkflowId, workflowStep["Next_Environment_Id"]) } : (Control)new LiteralControl("<i>N/A</i>"))
                .AddRow().AddCell(new LiteralControl("Deployment Plan"))
                .AddCell(new HtmlEncodedLiteral(modalHeaderText), new LiteralControl("&nbsp;"),
                    new SecuredModalHyperLink()
                    {
                        InnerText = "[change]",
                        NavigateUrl = ChangeDeploymentPlanPage.BuildUrl(this.ApplicationId, this.EnvironmentId),
                        Tasks = new[] { (Privobex.Security.BuildMasterSecuredTask)SecuredTask.WorkflowsManage, (Privobex.Security.BuildMasterSecuredTask)SecuredTask.PlansManage },
                        TaskMode = SecuredModalHyperLink.TaskValidationMode.RequireAll,
                        ApplicationId = this.ApplicationId,
                        EnvironmentId = this.EnvironmentId,
                    }
            );

            //Adjust label column width
            this.tblOverview.Rows[1].Cells[0].Width = Unit.Pixel(130);

            //Get approval requirements
            var dt = StoredProcs.Workflows_GetPromotionApprovalRequirements(WorkflowId, EnvironmentId).ExecuteDataTable();

            // One row per approval: an icon chosen by the type code, where "U" means user and any
            // other code means group, then the user column, then edit, move up, move down and
            // delete actions. The move and delete URLs carry the current raw URL as returnUrl, so
            // their handlers send the browser back here.
            foreach (DataRow dr in dt.Rows)
            {
                this.tblApprovalRequirements.AddRow()
                    .AddCell(new Image()
                        {
                            ImageUrl = dr["ApprovalType_Code"].Equals("U") ? this.ResolveUrl("~/Resources/Images/Icons/principal-U.svg") : this.ResolveUrl("~/Resources/Images/Icons/principal-G.svg"),
                            AlternateText = dr["ApprovalType_Code"].Equals("U") ? "User" : "Group"
                        },
                        new HtmlEncodedLiteral(" " + dr["Approval_Description"]))
                    .AddCell(dr["User_Name"] + Util.ConcatNE(" (", dr["RequiredInGroup_Count"], " User)"))
                    .AddCell(new ActionButtonContainer(
                        new ModalHyperLink() { NavigateUrl = "EditApproval.aspx?workflowId=" + WorkflowId + "&environmentId=" + EnvironmentId + "&approvalSequence=" + dr["Approval_Sequence"], ImageUrl = this.ResolveUrl("~/Resources/Images/Icons/smallediticon.svg"), AlternateText = "Edit Approval" },
                        new ImageTextHyperLink() { NavigateUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(MoveApproval) + string.Format("?workflowId={0}&environmentId={1}&approvalSequence={2}&direction={3}&returnUrl={4}", WorkflowId, EnvironmentId, dr["Approval_Sequence"], "U", HttpUtility.UrlEncode(Request.RawUrl)), ImageUrl = this.ResolveUrl("~/Resources/Images/Icons/uparrow.svg"), AlternateText = "Move Approval Up" },
                        new ImageTextHyperLink() { NavigateUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(MoveApproval) + string.Format("?workflowId={0}&environmentId={1}&approvalSequence={2}&direction={3}&returnUrl={4}", WorkflowId, EnvironmentId, dr["Approval_Sequence"], "D", HttpUtility.UrlEncode(Request.RawUrl)), ImageUrl = this.ResolveUrl("~/Resources/Images/Icons/downarrow.svg"), AlternateText = "Move Approval Down" },
                        new ImageTextHyperLink() { NavigateUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(DeleteApproval) + string.Format("?workflowId={0}&environmentId={1}&approvalSequence={2}&returnUrl={3}", WorkflowId, EnvironmentId, dr["Approval_Sequence"], HttpUtility.UrlEncode(Request.RawUrl)), ImageUrl = this.ResolveUrl("~/Resources/Images/Icons/smalldeleteicon.svg"), AlternateText = "Delete Approval" }
                    ));

                // An Or approval gets a heavy top border on every cell of the row just added,
                // which separates it from the row above. No border is drawn when the table holds
                // exactly two rows after the add.
                if ((tblApprovalRequirements.Rows.Count != 2) && (dr["Or_Indicator"].Equals(YN.Yes)))
                {
                    foreach (TableCell cell in (tblApprovalRequirements.Rows[tblApprovalRequirements.Rows.Count - 1].Cells))
                        cell.Style["border-top"] = "2px solid black";
                }
            }

            // With no approvals, a placeholder row spanning the three columns stands in for the
            // data rows.
            if (dt.Rows.Count == 0)
            {
                this.tblApprovalRequirements.AddRow()
                    .AddCell(new LiteralControl("No approval requirements have been entered for this workflow step."));
                this.tblApprovalRequirements.LastCell.ColumnSpan = 3;
            }

            // The add link is always appended as the last row, whether or not approvals exist.
            this.tblApprovalRequirements.AddRow()
                .AddCell(new HyperLinkButton() { Text = "Add New Approval", NavigateUrl = "EditApproval.aspx?workflowId=" + WorkflowId + "&environmentId=" + EnvironmentId, HyperLinkType = HyperLinkButton.HyperLinkTypes.Popup });
            this.tblApprovalRequirements.LastCell.ColumnSpan = 3;

            //Overlay Promotion Requirements if Trial
            this.ctlLicensing.ControlsToHide.Add(this.tblPromotionRequirements);

            var requirements = StoredProcs.PromotionRequirements_GetPromotionRequirements(WorkflowId, EnvironmentId).Execute();
            // The loop runs once per promotion requirement, giving each one a row; an empty result
            // leaves only the placeholder and add rows below.
            foreach (var requirement in requirements)
            {
                // Stays false unless the stored configuration deserializes and its type has
                // persistent properties or a custom editor attribute. The edit button is shown
                // only when this is true.
                bool hasConfiguration = false;

                try
                {
                    var configurable = (PromotionRequirementBase)Util.Persistence.DeserializeFromPersistedObjectXml(requirement.PromotionRequirement_Configuration);
                    hasConfiguration = Util.Persistence.GetPersistentProperties(configurable.GetType(), false).Any() || Util.Reflection.GetCustomAttribute<CustomEditorAttribute>(configurable.GetType()) != null;
                }
                catch { }

                // Delete asks for confirmation in the browser, then calls
                // DeletePromotionRequirement through a delegate URL whose arguments are the
                // workflow id, environment id and requirement sequence.
                this.tblPromotionRequirements.AddRow()
                    .AddCell(
                        new P(requirement.PromotionRequirement_Name) { Style = "margin: 0; font-weight: bold;" },
                        new P(requirement.PromotionRequirement_Description) { Style = "margin: 0 0 0 5px;" }
                    )
                    .AddCell(
                        new ActionButtonContainer(
                            new SmallEditButton()
                            {
                                ApplicationId = this.ApplicationId,
                                EnvironmentId = this.EnvironmentId,
                                NavigateUrl = EditPromotionRequirementModalPage.BuildUrl(this.ApplicationId, requirement.Workflow_Id, requirement.Environment_Id, requirement.PromotionRequirement_Sequence),
                                Visible = hasConfiguration
                            },
                            new ImageTextHyperLink()
                            {
                                OnClientClick = "return confirm('Are you sure you want to delete this?\\n\\nThis action cannot be undone');",
                                NavigateUrl = WUtil.CreateDelegateWithArgs(DeletePromotionRequirement, new[] { "workflowId", requirement.Workflow_Id.ToString(), "environmentId", requirement.Environment_Id.ToString(), "promotionRequirementSeq", requirement.PromotionRequirement_Sequence.ToString() }),
                                ImageUrl = "~/Resources/Images/Icons/smalldeleteicon.svg",
                                AlternateText = "Delete Promotion Requirement"
                            }
                        )
                    );
            }

            // A placeholder row spanning three columns stands in when there are no requirements.
            if (!requirements.Any())
                this.tblPromotionRequirements.AddRow().AddCell("No promotion requirements have been entered for this workflow step.").ColSpanLastCell(3);

            // UpdateOnClose names the promotion table, so closing the modal refreshes that table;
            // PartialRender returns only that table.
            this.tblPromotionRequirements.AddRow()
                .AddCell(
                    new OpenModalButtonLink() { InnerText = "Add New Promotion Requirement", Href = SelectPromotionRequirementTypePage.BuildUrl(this.ApplicationId, this.WorkflowId, this.EnvironmentId), UpdateOnClose = this.tblPromotionRequirements, ModalHeight = 600, ModalWidth = 800 }
                ).ColSpanLastCell(3).PadLastCell();

            // The recipe picker is scoped to the workflow step and receives its ids. The int cast
            // throws if Step_Sequence is DBNull.
            this.ctlRecipes.Controls.Add(
                new RecipePickerButton(RecipeScopes.WorkflowStep)
                {
                    RecipePropertyInfo = new RecipePropertyInfo { WorkflowId = this.WorkflowId, EnvironmentId = this.EnvironmentId, WorkflowStepSequence = (int)workflowStep["Step_Sequence"], ApplicationId = this.ApplicationId }
                }
            );
        }

        /// <summary>
        /// Partial renders write only the promotion requirements table and ignore data.
        /// </summary>
        protected override void PartialRender(HtmlTextWriter writer, string data)
        {
            this.tblPromotionRequirements.RenderControl(writer);
        }

        /// <summary>
        /// The handler is static and works only from the query string; int.Parse throws if any id
        /// is missing or not numeric. After the delete it redirects to the filtered return URL.
        /// </summary>
        private static void DeletePromotionRequirement(HttpContext ctx)
        {
            StoredProcs.PromotionRequirements_DeletePromotionRequirement(int.Parse(ctx.Request.QueryString["workflowId"]), int.Parse(ctx.Request.QueryString["environmentId"]), int.Parse(ctx.Request.QueryString["promotionRequirementSeq"])).ExecuteNonQuery();
            ctx.Response.Redirect(GetLocalReturnUrl(ctx));
        }

        /// <summary>
        /// The direction value is passed through unchecked; the page's links send "U" for up and
        /// "D" for down.
        /// </summary>
        private static void MoveApproval(HttpContext ctx)
        {
            StoredProcs.Workflows_MoveApproval(int.Parse(ctx.Request.QueryString["workflowId"]), int.Parse(ctx.Request.QueryString["environmentId"]), int.Parse(ctx.Request.QueryString["approvalSequence"]), ctx.Request.QueryString["direction"]).ExecuteNonQuery();
            ctx.Response.Redirect(GetLocalReturnUrl(ctx));
        }

        /// <summary>
        /// Removal goes through the add-or-remove procedure with the "R" code and nulls for the
        /// approval details.
        /// </summary>
        private static void DeleteApproval(HttpContext ctx)
        {
            StoredProcs.Workflows_AddOrRemoveApproval(int.Parse(ctx.Request.QueryString["workflowId"]), int.Parse(ctx.Request.QueryString["environmentId"]), int.Parse(ctx.Request.QueryString["approvalSequence"]), null, null, null, null, null, "R", null).ExecuteNonQuery();
            ctx.Response.Redirect(GetLocalReturnUrl(ctx));
        }

        private static string GetLocalReturnUrl(HttpContext ctx)
        {
            var returnUrl = ctx.Request.QueryString["returnUrl"];
            if (string.IsNullOrEmpty(returnUrl) || returnUrl.Any(char.IsControl))
                return ctx.Request.ApplicationPath;
            if (returnUrl.StartsWith("~/"))
                return returnUrl;
            if (returnUrl[0] != '/' || (returnUrl.Length > 1 && (returnUrl[1] == '/' || returnUrl[1] == '\\')))
                return ctx.Request.ApplicationPath;
            return returnUrl;
        }

        /// <summary>
        /// Declares the single task that this page performs.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.WorkflowsManage };
            }
        }
    }
}
