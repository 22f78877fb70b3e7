/*
 * Renders a build-scoped gadget showing which approvals a build still needs and which manual-type
 * approvals it has already received. The build row is loaded first, and its out-of-sequence flag
 * picks the checklist mode: one ApprovalsReceived checklist per workflow step not yet promoted to,
 * or a single checklist for the build's next environment. Received approvals for other
 * environments are then listed in a separate table, which is attached only when at least one
 * matches. All of these controls go into one Div, which is returned to the gadget host.
 */
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Build
{
    [GadgetProperties("Build Approvals", "Displays the approvals associated with a build.", GadgetScope.Build)]
    public sealed class BuildApprovalsGadget : GadgetBase
    {
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var container = new Div();

            // First() throws when the stored procedure returns no row, so the context must
            // identify an existing build; ApplicationId.Value likewise requires the context to
            // carry an application id.
            var build = Privobex.BuildMaster.Data.StoredProcs.Builds_GetBuild(context.ApplicationId.Value, context.ReleaseNumber, context.BuildNumber).Execute().First();

            // if outofseqpromos wasn't supported, build might be promoted to step that wasn't upcoming, so they might have approvals really
            // however, we also want to make sure all-approved envs are checked...so need this direction
            if ((bool)(YNIndicator)build.AllowOutOfSequencePromotions_Indicator)
            {
                var steps = StoredProcs.Workflows_GetWorkflow(build.Workflow_Id).Execute().WorkflowSteps_Extended;
                var promotions = StoredProcs.Builds_GetPromotions(build.Application_Id, build.Release_Number, build.Build_Number).Execute();

                // The group join keeps only steps whose environment has no promotion row, ordered
                // by step sequence. Example: steps Integration (1), Testing (2) and Production
                // (3), with a promotion only to Integration, yield checklists for Testing, then
                // Production.
                var stepsLeftFollowUp = from s in steps
                                        join p in promotions on s.Environment_Id equals p.Environment_Id into promotionsReceived
                                        where !promotionsReceived.Any()
                                        orderby s.Step_Sequence
                                        select s;
                foreach (var step in stepsLeftFollowUp)
                {
                    container.Controls.Add(new StyledTable(
                        new StyledTableHeaderRow("Approval Checklist: " + step.Environment_Name),
                        new StyledTableRow(new ApprovalsReceived
                        {
                            ApplicationId = context.ApplicationId.Value,
                            ReleaseNumber = context.ReleaseNumber,
                            BuildNumber = context.BuildNumber,
                            EnvironmentId = step.Environment_Id
                        })
                    ));
                }
            }
            else
            {
                var nextEnv = build.Next_Environment_Id;

                // don't display jumpline if empty
                if (nextEnv != null)
                {
                    container.Controls.Add(new StyledTable(
                        new StyledTableHeaderRow("Approval Checklist"),
                        new StyledTableRow(new ApprovalsReceived
                        {
                            ApplicationId = context.ApplicationId.Value,
                            ReleaseNumber = context.ReleaseNumber,
                            BuildNumber = context.BuildNumber,
                            EnvironmentId = build.Next_Environment_Id.Value
                        })
                    ));
                }
            }

            // view only decisions
            var decisions = from d in StoredProcs.Promotions_GetApprovalsReceived(context.ApplicationId.Value, context.ReleaseNumber, context.BuildNumber, null, null).Execute().BuildApprovalsReceived_Extended
                            where d.Environment_Id != build.Next_Environment_Id &&
                                    d.RequirementType_Code.StartsWith("M")
                            select d;

            // The decisions query above drops approvals for the build's next environment and any
            // whose requirement type code does not start with "M". This header row is created
            // whether or not anything matches.
            var table = new StyledTable(
                    new StyledTableHeaderRow("Approvals Received")
                );
            foreach (var approval in decisions)
            {
                // Each received approval becomes one row: a success icon, a non-breaking space,
                // the requirement description, the comment text joined through Util.ConcatNE with
                // " - ", and the approving user and received time formatted in local Eastern time.
                table.AddRow().AddCell(new StatusImg { Status = StatusType.Success },
                        new LiteralControl("&nbsp;"),
                        new Span(approval.Requirement_Description),
                        new Span(Util.ConcatNE(" - ", approval.Comments_Text)),
                        new I(" (on " + WUtil.FormatFriendlyUserActionTime(approval.User_Name, approval.Received_Date, DateTimeFormat.LocalEasternTime) + ")"));
            }

            // Any() runs the filter again over the rows already fetched; when nothing matches, the
            // header-only table is left off the page.
            if (decisions.Any())
                container.Controls.Add(table);

            return container;
        }
    }
}
