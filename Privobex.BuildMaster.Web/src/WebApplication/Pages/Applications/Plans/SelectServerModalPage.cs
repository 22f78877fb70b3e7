using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    /// <summary>
    /// Modal page that asks on which server a plan's action runs: each active server leads to the
    /// action editor with that server, for the action at ActionSeq or a new action of ActionType.
    /// </summary>
    [ApplicationCanonicalUrl("/plans/select-server")]
    [Tag("actions")]
    [PageTitle("Select Server")]
    [ModalPage]
    [SecuredTaskRequired(SecuredTask.ManageDeploymentPlans)]
    internal sealed class SelectServerModalPage : ApplicationPageBase
    {
        [QueryStringArgument]
        public int PlanActionGroupId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ActionSeq { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type ActionType { get; set; }

        public static string BuildUrl(int applicationId, int planActionGroupId, int actionSeq)
        {
            return BuildBaseUrl<SelectServerModalPage>(applicationId, Arg("PlanActionGroupId", planActionGroupId), Arg("ActionSeq", actionSeq));
        }
        public static string BuildUrl(int applicationId, int planActionGroupId, Type actionType)
        {
            return BuildBaseUrl<SelectServerModalPage>(applicationId, Arg("PlanActionGroupId", planActionGroupId), Arg("ActionType", actionType));
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                ItemPickList.Create(
                    DB.Servers_GetServers(YNIndicator.No),
                    s => s.Server_Name,
                    s => s.ServerType_Code,
                    s => this.ActionSeq != null
                        ? EditActionModalPage.BuildUrl(this.ApplicationId, this.PlanActionGroupId, this.ActionSeq.Value, serverId: s.Server_Id)
                        : EditActionModalPage.BuildUrl(this.ApplicationId, this.PlanActionGroupId, this.ActionType, serverId: s.Server_Id)
                ),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
