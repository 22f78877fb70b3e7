/*
 * A modal page that creates or edits a server group or server pool. A group is stored as a server
 * record whose type code marks it as a group or pool. An existing group is read with the same
 * server query used for servers, and the form is filled with its name, environments, member
 * servers and pool flag. Save turns the chosen environment names into ids and passes everything,
 * including ServerGroupId, to a single create-or-update call, then closes the modal. Privilege
 * checks are scoped to ServerGroupId, which is null for a new group.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ServerRoles;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [Tag("servers")]
    [Tag("server-groups")]
    [PageTitle("Create Server Group")]
    [CanonicalUrl("/administration/environments/edit-server-group")]
    [ModalPage]
    internal sealed partial class EditServerGroupPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ServerGroupId { get; set; }

        public static string BuildUrl(int? serverGroupId = null)
        {
            return HttpArgumentProvider.BuildUrl<EditServerGroupPage>(Arg("ServerGroupId", serverGroupId));
        }

        protected override void CreateChildControls()
        {
            // All three values depend only on whether ServerGroupId is present. First() throws if
            // the id matches no server row.
            var serverGroup = this.ServerGroupId != null ? DB.Servers_GetServer(this.ServerGroupId) : null;
            var server = this.ServerGroupId != null ? serverGroup.Servers.First() : null;
            var serversInGroup = this.ServerGroupId != null ? DB.Servers_GetServersInGroup(this.ServerGroupId, true) : Enumerable.Empty<global::Privobex.BuildMaster.Data.Tables.Servers>();

            // Loaded once and used twice: as the tag suggestions and as the lookup table that maps
            // names to ids on save.
            var environments = DB.Environments_GetEnvironments();

            if (server != null)
                this.Title = "Edit " + server.Server_Name + " Server Group";

            // A new group starts with an empty, required name of at most 50 characters.
            var txtName = new ValidatingTextBox
            {
                MaxLength = 50,
                Required = true,
                Text = server != null ? server.Server_Name : string.Empty
            };

            // The box is checked only when the type code equals Pool. A null server makes the
            // comparison false. The Pooling field is visible only for an existing pool, so for new
            // or plain groups this stays unchecked and Save writes the Group code.
            var chkPool = new SimpleCheckBox
            {
                Text = "This group is a server pool",
                Checked = (server?.ServerType_Code == ServerTypeCodes.Pool)
            };

            var ctlServersInGroup = new MultipleServerSelector(serversInGroup, true);

            // Every environment name is offered, and an existing group's current environment names
            // are preselected.
            var ctlEnvironments = new TagTextBox(environments.Select(e => e.Environment_Name), serverGroup == null ? Enumerable.Empty<string>() : serverGroup.Environments_Extended.Select(e => e.Environment_Name));

            var btnSave = new PostBackButtonLink(
                "Save",
                () =>
                {
                    // Names are matched case-insensitively, and tags with no matching environment
                    // are dropped. For example, tags "prod" and "qa" with Prod=3 and QA=5 give ids
                    // 3 and 5, joined later as "3,5".
                    var environmentIds = ctlEnvironments.SelectedTags.Join(
                        environments,
                        t => t,
                        _e => _e.Environment_Name,
                        (t, _e) => _e.Environment_Id,
                        StringComparer.OrdinalIgnoreCase
                    );

                    // The same call handles both cases: a new group passes a null ServerGroupId.
                    // Environment ids and member server ids are passed as comma-separated strings.
                    DB.Servers_CreateOrUpdateServer(
                        txtName.Text,
                        null,
                        YNIndicator.Yes,
                        chkPool.Checked ? ServerTypeCodes.Pool : ServerTypeCodes.Group,
                        null,
                        string.Join(",", environmentIds),
                        ctlServersInGroup.SelectedServerIdsCsv,
                        null,
                        null,
                        this.ServerGroupId
                    );

                    // Reached only after the save call returns, so an exception leaves the modal
                    // open.
                    this.CloseModalWindow(true);
                }
            );

            // controls
            this.MainContent.Add(
                InfoBox.Warning(
                    new P(
                        "Server groups are legacy and should only be used for legacy plans. New OtterScript plans should use ",
                        new A(ServerRolesOverviewPage.BuildUrl(), "Server Roles") { Target = "_parent" },
                        " instead. Server Roles have the added benefits of cascaded variable support, OtterScript context support, ",
                        "infrastructure sync support, and implicit environment association based on the servers contained within the role."
                    )
                ),
                new SlimFormField("Name:", txtName),
                new SlimFormField("Environments:", ctlEnvironments),
                new SlimFormField("Servers:", ctlServersInGroup),
                new SlimFormField("Pooling:", chkPool)
                {
                    Visible = server?.ServerType_Code == ServerTypeCodes.Pool,
                    HelpText = "A server pool is a special type of server group that, when an action is executed against it in a deployment plan, the action will select a single available server in the pool to run against."
                },
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {
            // The server-management task is checked against ServerGroupId as the last scope
            // argument, so a new group is checked with a null id.
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Operations_ManageServerSecurity, null, null, null, this.ServerGroupId);
        }
    }
}
