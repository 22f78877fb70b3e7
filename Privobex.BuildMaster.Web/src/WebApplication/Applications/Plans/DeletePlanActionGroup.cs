/*
 * Shows a pop-up that asks the user to confirm deleting one plan action group, then deletes it.
 * The group id comes from the query string. CreateChildControls reads the group's row once and
 * uses it for both the page title and the warning text. It also wires the delete button to run the
 * delete stored procedure and close the window. The two static helpers return text pieces that
 * carry their own spacing, so they can be dropped into a sentence and simply vanish when there is
 * nothing to show.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Data;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web;
using Privobex.Serialization;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    [Tag("deployment-plans")]
    [Tag("actions")]
    public sealed class DeletePlanActionGroup : LegacyPopUpPageBase
    {
        /// <summary>
        /// Parsed from the query string on every access, so the click handler on postback reads the
        /// same id that was used to build the page.
        /// </summary>
        public int PlanActionGroupId
        {
            get { return this.parseQueryStringId("planActionGroupId", true); }
        }
        protected override Privobex.Web.ClientResources.ResourceVersion TargetClientScriptVersion
        {
            get
            {
                return PrivobexLibCR.Versions.jq161;
            }
        }
        protected override Web.Security.SecuredTask[] TasksPerformed
        {
            get
            {
                return new Web.Security.SecuredTask[]
				{
					Web.Security.SecuredTask.ManageDeploymentPlans
				};
            }
        }


        public DeletePlanActionGroup()
        {
        }
        protected override void CreateChildControls()
        {
            // The row supplies ActionGroup_Name, Action_Count and Plan_ActionGroup_Count for the
            // text below; it is fetched on every request, including the postback that performs the
            // delete.
            DataRow dr = StoredProcs.Plans_GetPlanActionGroup(PlanActionGroupId).ExecuteDataRow();

            Page.Title = "Delete " + FormatActionGroupNameEncoded(dr) + "Action Group?";

            Button btnDelete = new Button() { CssClass = "button", Text = "Delete Action Group" };

            // Runs on the postback raised by the button, after CreateChildControls has rebuilt the
            // controls; the delete must finish before the window is closed.
            btnDelete.Click += delegate
            {
                StoredProcs.Plans_DeletePlanActionGroup(PlanActionGroupId).ExecuteNonQuery();
                this.CloseWindow(false);
            };

            // For a group named Build with 3 actions, the warning reads 'delete the "Build" action
            // group and the 3 actions within it?'; the note is added only when
            // Plan_ActionGroup_Count is greater than 1.
            MainContent.Add(
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Warning,
                    Controls =
					{
						new HtmlEncodedLiteral(string.Format(
							"Deleting an action group is permanent and therefore cannot be undone. Are you " +
								"sure you want to delete the {0}action group{1}?", FormatActionGroupNameEncoded(dr),
							FormatActionCount((int)dr["Action_Count"]))
						),
						new LiteralControl(((int)dr["Plan_ActionGroup_Count"]) > 1 ? "<br /><br /><strong>Note:</strong> deleting this action group will not affect the other deployment plans that share this plan." : "")
					}
                },
                new ActionButtonContainer(
                    btnDelete,
                    new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Returns the specified count, and pluralizes as needed; otherwise empty string.
        /// </summary>
        private static string FormatActionCount(int count)
        {
            // 1 gives " and the 1 action within it", 2 gives " and the 2 actions within it", and 0
            // or a negative value gives an empty string, so the sentence ends at "action group".
            if (count > 0)
                return " and the " + count + " action" + (count > 1 ? "s" : "") + " within it";
            return string.Empty;
        }

        /// <summary>
        /// Returns the encoded ActionGroup_Name, else string.Empty;
        /// </summary>
        private static string FormatActionGroupNameEncoded(DataRow planActionGroup)
        {
            // The as cast yields null for DBNull or a non-string value, so a missing name produces
            // an empty string instead of an exception.
            if (string.IsNullOrEmpty(planActionGroup["ActionGroup_Name"] as string))
                return string.Empty;

            // The trailing space lets callers put the result straight before the next word, as in
            // 'Delete "Build" Action Group?'.
            return string.Format("\"{0}\" ", HttpUtility.HtmlEncode((string)planActionGroup["ActionGroup_Name"]));
        }
    }
}
