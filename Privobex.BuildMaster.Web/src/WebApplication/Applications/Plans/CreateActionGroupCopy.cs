/*
 * Serves a pop-up page that makes a new action group as an independent copy of a chosen source
 * group in the current application and environment. The shared base page either shows the
 * source-picking form or, in auto-create mode, calls CreateActionGroup directly. This class adds a
 * warning under the form's heading. Its CreateActionGroup reads the source group and its actions,
 * creates the new group, then recreates every action under it. The copy keeps no tie to the
 * source, so later edits to either group do not reach the other.
 */
namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    using System.Data;
    using System.Linq;
    using Privobex.BuildMaster.Data;
    using static Privobex.BuildMaster.Data.Domains;
    using Privobex.BuildMaster.Data.StoredProcedures;
    using Privobex.BuildMaster.Web.Controls;
    using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
    using Privobex.Web.Controls;
    using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

    /// <summary>
    /// Creates a new copy or link to an existing action group.
    /// </summary>
    [Tag("actions"), Tag("deployment-plans")]
    public sealed class CreateActionGroupCopy : CreateLinkCopyPlan
    {
        public CreateActionGroupCopy()
        {
            this.Title = "Copy Action Group";
        }

        protected override string Description { get { return "Creates a copy of a source action group."; } }
        protected override string Verb { get { return "Copy";  } }

        /// <summary>
        /// Lets the base page build its form first, then places the warning box right after the
        /// form's PageHeading.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // In auto-create mode the base page adds no PageHeading, because it has already run
            // CreateActionGroup. This lookup then finds nothing, and the method returns without
            // adding the warning.
            var desc = this.MainContent.Find<PageHeading>().FirstOrDefault();
            if (desc == null)
                return;

            CUtil.AddAfter(
                desc,
                new InfoBox()
                {
                    BoxType = InfoBox.InfoBoxTypes.Warn,
                    Controls = {
                        new System.Web.UI.LiteralControl("Once created, a copied action group can never be changed to a linked action group. Changes made to the original group will never affect this group.")
                    }
                }
            );
        }

        /// <summary>
        /// The source group and its actions arrive in one DataSet with two named tables. The new
        /// group takes the source's name, description and predicate, but the deployable,
        /// environment and application come from this page.
        /// </summary>
        protected override void CreateActionGroup(int sourcePlanActionGroupId, int? deployableId)
        {
            DataSet ds = StoredProcs.Plans_GetPlanActionGroup(sourcePlanActionGroupId).ExecuteDataSet(new[] { "PlanActionGroups_Extended", "PlanActions_Extended" });
            // Assumes the source ID exists: with no group row, Rows[0] throws and nothing gets
            // created.
            DataRow actionGroup = ds.Tables["PlanActionGroups_Extended"].Rows[0];

            var createCommand = StoredProcs.Plans_CreatePlanActionGroup(
                null,
                null,
                null,
                deployableId,
                this.EnvironmentId,
                this.ApplicationId,
                null,
                null,
                null,
                YN.Yes,
                actionGroup["ActionGroup_Name"] as string,
                actionGroup["ActionGroup_Description"] as string,
                actionGroup["Predicate_Configuration"] as string,
                actionGroup["Predicate_Description"] as string);

            // Must run before the loop, because each new action is attached through
            // createCommand.ActionGroup_Id, which is read after this execution.
            createCommand.ExecuteNonQuery();

            foreach (DataRow actionRow in ds.Tables["PlanActions_Extended"].Rows)
            {
                // Each source action is recreated in the source's row order. The "as" casts turn
                // DBNull columns into null, so a column with no value, such as Server_Id or
                // Retry_Count, is passed on as null rather than throwing.
                var newActionStoredProc = StoredProcs.Plans_CreateOrUpdateAction(
                    createCommand.ActionGroup_Id,
                    null,
                    actionRow["Server_Id"] as int?,
                    actionRow["Server_Variable_Name"] as string,
                    actionRow["Action_Description"] as string,
                    actionRow["ResumeNextOnFailure_Indicator"] as string,
                    actionRow["Action_Configuration"] as string,
                    actionRow["ActionType_Name"] as string,
                    actionRow["Active_Indicator"] as string,
                    actionRow["Retry_Count"] as int?,
                    actionRow["LogFailureAsWarning_Indicator"] as string,
                    actionRow["Target_Server_Id"] as int?,
                    actionRow["Target_Server_Variable_Name"] as string,
                    actionRow["ExtensionConfiguration_Id"] as int?
                );
                newActionStoredProc.ExecuteNonQuery();
            }

            // Closes the pop-up only after the group and all its actions have been written,
            // handing over the application's plan overview URL.
            this.CloseWindow(PlanOverviewPage.BuildUrl(this.ApplicationId));
        }
    }
}
