/*
 * Shows which server a deployment plan acts on, as a div with class "action-servers" holding a
 * text label followed by an icon. CreateChildControls asks GetServerImage to choose an Img from
 * the plan's server fields, and if it gets none the div stays empty. GetServerImage tests the
 * cases in a fixed order: a transfer target first, then a server variable, then a server group,
 * then Server_Id 1, and otherwise a plain server. The three helpers build the image and alt text
 * for their case.
 */
using Privobex.BuildMaster.Data.Tables;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.DeploymentPlans
{
    public sealed class ServerImage : Div
    {
        private Plans_InApplications plan;

        public ServerImage(Plans_InApplications plan)
        {
            this.plan = plan;
            this.Class = "action-servers";
        }

        protected override void CreateChildControls()
        {
            var img = GetServerImage(this.plan);
            if (img == null)
                return;

            // The alt text is HTML-encoded and written as a visible label, followed by a space and
            // then the icon itself.
            this.Controls.Add(new System.Web.UI.LiteralControl(System.Web.HttpUtility.HtmlEncode(img.Alt) + " "), img);
        }

        private static Img GetServerImage(Plans_InApplications plan)
        {
            // A plan with neither a server id nor a server variable gets no icon, so nothing is
            // rendered.
            if(plan.Server_Id == null && plan.Server_Variable_Name == null)
                return null;

            // The order matters. A plan with Server_Variable_Name "web" and a Target_Server_Id of
            // 5 gets the transfer icon, not the variable icon. A Server_Id of exactly 1 gets its
            // own icon.
            if (plan.Target_Server_Id != null || plan.Target_Server_Variable_Name != null)
                return GetTransferFilesImage(plan);
            else if (plan.Server_Variable_Name != null)
                return GetServerVariableImage(plan);
            else if (plan.ServerGroup_Indicator == "Y")
                return GetServerGroupImage(plan);
            else if (plan.Server_Id == 1)
                return new Img { Src = "/Resources/Images/Icons/primaryservericon.svg", Alt = plan.Server_Name };
            else
                return new Img { Src = "/Resources/Images/Icons/servericon.svg", Alt = plan.Server_Name };
        }

        private static Img GetServerGroupImage(Plans_InApplications plan)
        {
            return new Img { Src = "/Resources/Images/Icons/servergroupicon.svg", Alt = plan.Server_Name };
        }

        private static Img GetServerVariableImage(Plans_InApplications plan)
        {
            // The variable name is wrapped in percent signs, so "web" becomes the label "%web%".
            return new Img { Src = "/Resources/Images/Icons/variableserver.svg", Alt = "%" + plan.Server_Variable_Name + "%" };
        }

        private static Img GetTransferFilesImage(Plans_InApplications plan)
        {
            // A transfer to a group uses the server-to-group icon, and its label uses only the two
            // server names.
            if (plan.Target_ServerGroup_Indicator == "Y")
            {

                return new Img { Src = "/Resources/Images/Icons/servertogroup.svg", Alt = plan.Server_Name + " → " + plan.Target_Server_Name, Class = "transfer" };
            }
            else
            {

                // Each side of the arrow is built through CoalesceStr from the server name or the
                // %variable% form of its variable name.
                return new Img { Src = "/Resources/Images/Icons/servertoserver.svg", Alt = BuildMaster.Util.CoalesceStr(plan.Server_Name, "%" + plan.Server_Variable_Name + "%") + " → " + BuildMaster.Util.CoalesceStr(plan.Target_Server_Name, "%" + plan.Target_Server_Variable_Name + "%"), Class = "transfer" };
            }
        }
    }
}
