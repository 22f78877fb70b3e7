/*
 * Shows a modal tag editor for the roles of the server named by ServerId, offering every known
 * role and preselecting the ones the server already has. On submit, each chosen name is resolved
 * to a role id, and any role that does not yet exist is created. The server is then saved with the
 * comma-joined id list inside one transaction before the modal closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Directory;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Render;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers
{
    [ModalPage(MinimumWidth = 640, MinimumHeight = 300)]
    [CanonicalUrl("/administration/environments/servers/assign-roles")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ServerManage)]
    internal sealed class AssignServerRolesPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int ServerId { get; set; }

        public static string BuildUrl(int serverId)
        {
            return HttpArgumentProvider.BuildUrl<AssignServerRolesPage>(
                Arg("ServerId", serverId)
            );
        }

        protected override async Task CreateChildControlsAsync()
        {
            var info = await new BuildMaster.Data.DB.Context(false).Servers_GetServerAsync(this.ServerId);
            var server = info.Servers.FirstOrDefault();
            this.Title = "Assign " + server.Server_Name + " Server Roles";
            var serverRoles = await new BuildMaster.Data.DB.Context(false).ServerRoles_GetServerRolesAsync();

            // The first list holds the tag suggestions and the second the starting selection; with
            // AllowTagCreation on, names outside the known roles can be typed. Validation splits
            // the text on spaces and commas and checks each piece, and the Aggregate keeps the
            // first invalid result or, if all pass, the last one.
            var txtServerRoles = new TagTextBox(
                serverRoles.Select(r => r.ServerRole_Name),
                info.ServerRoles_Extended.Select(r => r.ServerRole_Name)
            )
            {
                AllowTagCreation = true,
                ServerValidate = stack => stack.Split(new[] { ' ', ',' }).Select(CommonNameValidator.ServerRole).Aggregate((a, b) => a.IsValid ? b : a)
            };
            var addButton = new PostBackButtonLink()
            {
                InnerText = "Assign Server Roles",
                ClickAsync = async () =>
                {
                    using (var db = new BuildMaster.Data.DB.Context())
                    {
                        db.BeginTransaction();

                        var serverRoleIds = new List<int>();
                        // Names are matched case-sensitively against the roles loaded when the
                        // page was built. For example, for the tags web (existing id 3) and a new
                        // name that gets id 7 on creation, serverRoleIds ends as 3, 7.
                        foreach (var name in txtServerRoles.SelectedTags)
                        {
                            var existingRole = serverRoles.FirstOrDefault(r => r.ServerRole_Name == name);
                            if (existingRole == null)
                                serverRoleIds.Add((await db.ServerRoles_CreateOrUpdateServerRoleAsync(name, null, null)).Value);
                            else
                                serverRoleIds.Add(existingRole.ServerRole_Id);
                        }

                        // The role ids are stored as one comma-separated string, "3,7" in the
                        // example above; the name loaded for this server is passed back, and
                        // ServerId selects the row.
                        await db.Servers_CreateOrUpdateServerAsync(server.Server_Name, null, null, null, null, string.Join(",", serverRoleIds), null, this.ServerId);

                        // The commit is only reached if every role creation and the server update
                        // finished without throwing.
                        db.CommitTransaction();
                    }

                    this.CloseModalWindow();
                }
            };

            this.MainContent.Add(
                new SlimFormField("Roles:", txtServerRoles),
                new ActionButtonContainer(
                    addButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
