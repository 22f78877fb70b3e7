/*
 * Renders a modal page that edits which servers belong to one server group, named by the GroupId
 * query-string value. Building the controls loads every server to check that the id is a group,
 * then seeds a multi-server selector with the group's current members. A Save postback sends the
 * selected ids as a CSV to the update procedure and closes the modal.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [CanonicalUrl("/administration/environments/server-group-servers")]
    [SecuredTaskRequired(SecuredTask.ManageServers)]
    [ModalPage]
    [Tag("server-groups")]
    [AlternateUrl("/administration/environments/servergroupservers", CopyQueryString = true, RedirectType = RedirectType.Permanent)]
    internal sealed class ServerGroupServersPage : CanonicalPageBase
    {
        public static string BuildUrl(int groupId)
        {
            // The group id goes into the query string as GroupId, which binds to the GroupId
            // property on the next request.
            return BuildBaseUrl<ServerGroupServersPage>(Arg("GroupId", groupId));
        }

        [QueryStringArgument]
        public int GroupId { get; set; }

        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq171;

        protected override void CreateChildControls()
        {
            var servers = StoredProcs.Environments_GetServers(YN.Yes).Execute();
            // Groups are found in the same server list as plain servers and are told apart by
            // their group indicator.
            var group = servers.FirstOrDefault(s => s.Server_Id == GroupId);
            // An unknown id, or the id of a plain server, stops the page with an exception.
            if (group == null || !(bool)(YNIndicator)group.ServerGroup_Indicator)
            {
                throw new InvalidOperationException("Specified group ID does not exist or is not a server group.");
            }

            // The current members fill the selector, so saving without changes resubmits the same
            // set.
            var serversInGroup = StoredProcs.Environments_GetServersInGroup(this.GroupId, YN.Yes).Execute();

            this.Title = string.Format("Edit Servers in {0}", group.Server_Name);

            var txtServersInGroup = new MultipleServerSelector(serversInGroup, true);

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save",
            };
            btnSave.Click += (s, e) =>
            {
                // The selection is sent as one CSV string, and the modal closes only after the
                // update has run.
                StoredProcs.Environments_UpdateServerGroupServers(this.GroupId, txtServersInGroup.SelectedServerIdsCsv).Execute();
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new PageHeading { Description = "Type in the textbox to search for servers or select a server from a dropdown." },
                new SlimFormField("Servers in group:", txtServersInGroup),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
