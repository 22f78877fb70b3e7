/*
 * A pop-up page that confirms and deletes one action from a plan. It loads the action by planId
 * and actionSeq to fill the title and a warning. The delete button removes the action by
 * planActionGroupId and actionSeq, then closes the window. An extra note appears when the action
 * is shared by other deployment plans.
 */
namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    using System.Data;
    using System.Web;
    using System.Web.UI.WebControls;
    using Privobex.BuildMaster.Data;
    using Privobex.BuildMaster.Data.StoredProcedures;
    using Privobex.BuildMaster.Web.Controls;
    using Privobex.Web.Controls;
    using Privobex.Web.Controls.ButtonLinks;
    using Privobex.BuildMaster.Web.Security;
    using Privobex.Web.ClientResources;
    using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

    /// <summary>
    /// Confirms deleting an action.
    /// </summary>
    [Tag("deployment-plans"), Tag("actions")]
    public sealed class DeleteAction : LegacyPopUpPageBase
    {
        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }
        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTask.Plans_ManagePlans }; }
        }
        
        /// <summary>
        /// All three ids are required query-string values and are parsed again on each access.
        /// </summary>
        public int PlanActionGroupId
        {
            get { return this.parseQueryStringId("planActionGroupId", true); }
        }
        public int PlanId
        {
            get { return this.parseQueryStringId("planId", true); }
        }
        public int ActionSequence
        {
            get { return this.parseQueryStringId("actionSeq", true); }
        }

        protected override void CreateChildControls()
        {
            // The action row is reloaded whenever child controls are built, including on the
            // postback that carries the delete click.
            DataRow drAction = StoredProcs.Plans_GetAction(this.PlanId, this.ActionSequence).ExecuteDataRow();

            // The action type name is HTML-encoded before it goes into the title.
            this.Title = "Delete \"" + HttpUtility.HtmlEncode(drAction["ActionType_Name"].ToString()) + "\" Action?";

            var deleteButton = new Button
            {
                CssClass = "button",
                Text = "Delete Action"
            };

            deleteButton.Click += (s, e) =>
                {
                    // The delete is keyed by PlanActionGroupId and ActionSequence, while the
                    // lookup above uses PlanId and ActionSequence.
                    var spDeleteAction = StoredProcs.Plans_DeleteAction(this.PlanActionGroupId, this.ActionSequence);

                    spDeleteAction.ExecuteNonQuery();

                    this.CloseWindow(false);
                };

            this.MainContent.Add(
                new InfoBox()
                {
                    BoxType = InfoBox.InfoBoxTypes.Warn,
                    Controls = 
                    {
                        new HtmlEncodedLiteral(string.Format("Deleting an action is permanent and therefore cannot be undone. Are you sure you want to delete the \"{0}\" action?", drAction["ActionType_Name"])),
                        new System.Web.UI.LiteralControl(drAction["Shared_Indicator"].Equals("Y") ? "<br /><br /><strong>Note:</strong> this action is shared by other deployment plans. Deleting the action from this action group will also delete the action from all its other shared groups." : string.Empty)
                    }
                },
                new ActionButtonContainer(
                    deleteButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
