/*
 * Serves a pop-up page that makes a new action group linked to a chosen source group rather than
 * copied from it. The shared base page supplies the form and the auto-create path. This class
 * supplies only the title, the wording and the create step. That step reads the source group's
 * Plan_Id and creates a group that references it, leaving name, description and predicate empty.
 * No action rows are touched.
 */
using System.ComponentModel;
using System.Data;
using System.Security;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    /// <summary>
    /// Creates a new copy or link to an existing action group.
    /// </summary>
    [Tag("deployment-plans"), Tag("actions")]
    public sealed class CreateActionGroupLink : CreateLinkCopyPlan
    {
        public CreateActionGroupLink()
        {
            this.Title = "Link Action Group";
        }

        protected override string Description
        {
            get
            {
                return "Create an action group that is linked to a source action group.";
            }
        }

        protected override string Verb
        {
            get
            {
                return "Link";
            }
        }

        /// <summary>
        /// Only the source group row is used, even though the DataSet also loads its actions. A
        /// missing source row makes Rows[0] throw before anything is created.
        /// </summary>
        protected override void CreateActionGroup(int sourcePlanActionGroupId, int? deployableId)
        {
            DataSet ds = StoredProcs.Plans_GetPlanActionGroup(sourcePlanActionGroupId).ExecuteDataSet(new[] { "PlanActionGroups_Extended", "PlanActions_Extended" });
            DataRow actionGroup = ds.Tables["PlanActionGroups_Extended"].Rows[0];

            // Passes the source's Plan_Id as the second argument, where the copy page passes null.
            // The tenth argument is YN.No here and YN.Yes in the copy and new-group pages. The new
            // group's own text fields stay null.
            var createCommand = StoredProcs.Plans_CreatePlanActionGroup(
                null,
                (int)actionGroup["Plan_Id"],
                null,
                deployableId,
                this.EnvironmentId,
                this.ApplicationId,
                null,
                null,
                YN.No,
                null,
                null,
                null,
                null,
                null
            );

            createCommand.ExecuteNonQuery();

            // The window closes with the plan overview URL only after the create command has run.
            this.CloseWindow(PlanOverviewPage.BuildUrl(this.ApplicationId));
        }
    }
}
