/*
 * Modal that sets the full list of roles for one server. Known role names feed the tag box as
 * suggestions, the server's current roles fill it as initial tags, and new tags are allowed. On
 * submit, each selected tag is matched to an existing role by exact name or created as a new role.
 * The collected ids are then written onto the server inside one transaction before the modal
 * closes.
 */
using System.Linq;
using System.Threading.Tasks;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [CanonicalUrl("/administration/environments/servers/assign-roles")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageEnvironments)]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 300)]
    internal sealed class AssignServerRolesPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int ServerId { get; set; }


        public static string BuildUrl(int serverId) => HttpArgumentProvider.BuildUrl<AssignServerRolesPage>(Arg("ServerId", serverId));

        protected override async Task CreateChildControlsAsync()
        {
            var info = await new Context(false).Servers_GetServerAsync(this.ServerId);
            var server = info.Servers.FirstOrDefault();

            this.Title = "Assign " + server.Server_Name + " Server Roles";

            var serverRoles = await new Context(false).ServerRoles_GetServerRolesAsync();

            var txtServerRoles = new TagTextBox(
                serverRoles.Select(r => r.ServerRole_Name),
                info.ServerRoles_Extended.Select(r => r.ServerRole_Name)
            )
            {
                AllowTagCreation = true,
                ServerValidate = v => v.Split(new[] { ' ', ',' }).Select(CommonNameValidator.ServerRole).Aggregate((a, b) => a.IsValid ? b : a)
            };

            var btnCreate = new PostBackButtonLink
            {
                InnerText = "Assign Server Roles",
                ClickAsync = async () =>
                {
                    using (var db = new Context())
                    {
                        db.BeginTransaction();

                        var serverRoleIds = new System.Collections.Generic.List<int>();
                        foreach (var name in txtServerRoles.SelectedTags)
                        {
                            // Matching is case-sensitive, so a tag that differs from an existing
                            // role only in case creates a new role.
                            var role = serverRoles.FirstOrDefault(r => r.ServerRole_Name == name);
                            if (role == null)
                                serverRoleIds.Add((await db.ServerRoles_CreateOrUpdateServerRoleAsync(name)).Value);
                            else
                                serverRoleIds.Add(role.ServerRole_Id);
                        }

                        // The ids go in as one comma-joined string; for example, roles 3 and 7
                        // become "3,7".
                        await db.Servers_CreateOrUpdateServerAsync(server.Server_Name, null, null, null, null, string.Join(",", serverRoleIds), null, this.ServerId);

                        db.CommitTransaction();
                    }

                    this.CloseModalWindow();
                }
            };

            this.MainContent.Add(
                new SlimFormField("Roles:", txtServerRoles),
                new ActionButtonContainer(btnCreate, new CloseModalButtonLink())
            );
        }

    }
}
