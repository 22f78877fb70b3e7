/*
 * Shows one server's details: name, agent type, encryption mode, live status, environments, roles
 * and a recent error log. CreateChildControlsAsync loads the server, its environments and roles,
 * and its log messages inside one DB context, then deserializes the stored agent configuration and
 * builds the layout. Status is rendered once at load through GetServerStatusBlock. A startup
 * script hands the client the URL of the GetServerStatus Ajax method and the id of the status
 * span, and that endpoint returns markup from the same GetServerStatusBlock. Edit and assign-roles
 * links appear only for managers while infrastructure sync is off, and the error section only for
 * managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using static Privobex.PrivobexLib.Util;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [PageTitle("Server Details")]
    [CanonicalUrl("/administration/environments/servers/server")]
    internal sealed class ServerDetailsPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int ServerId { get; set; }

        public static string BuildUrl(int serverId) => HttpArgumentProvider.BuildUrl<ServerDetailsPage>(Arg("ServerId", serverId));

        protected override async Task CreateChildControlsAsync()
        {
            // Evaluated once and reused for the edit link, the assign-roles link and the
            // visibility of the Server Errors section.
            var canManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Server_Instances_Manage);

            DB.Outputs.Servers_GetServer data;
            global::Privobex.BuildMaster.Data.Tables.Servers server;
            IList<LogMessages_Extended> errorLog;
            using (var db = new DB.Context())
            {
                data = await db.Servers_GetServerAsync(this.ServerId);
                server = data.Servers.FirstOrDefault();
                // An unknown ID ends in a 404 before the log query runs.
                if (server == null)
                    throw new HttpException(404, $"Server ID={this.ServerId} not found.");
                errorLog = await db.Servers_GetServerLogsAsync(server.Server_Id, 10);
            }

            this.Title = server.Server_Name + " Server";

            // Separates a configuration that failed to decrypt from one that is absent. The Type
            // row shows "decryption failed" in the first case and "not configured" in the second.
            bool encryptionSettingsCorrupt = false;

            BuildMasterAgent agent = null;
            // A null or empty configuration leaves agent null.
            if (!string.IsNullOrEmpty(server.Agent_Configuration))
            {
                try
                {
                    // Only CryptographicException is caught; any other deserialization failure, or
                    // a cast failure, propagates out of the page.
                    agent = (BuildMasterAgent)Persistence.DeserializeFromPersistedObjectXml(server.Agent_Configuration);
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    encryptionSettingsCorrupt = true;
                }
            }

            var editServerPageUrl = CreateOrEditServerPage.BuildUrl(server.Server_Id);

            // Null when there is no agent or it is not a TcpAgent, and then the Encryption row is
            // hidden. For a TcpAgent, a set EncryptionKey shows "AES" even if SslRequired is true;
            // otherwise SslRequired gives "SSL" and anything else "None".
            var tcpAgent = agent as TcpAgent;

            // Writes a document-ready call ServerDetailsPage.Init({...}). The status URL carries
            // this server's ID, and statusContainerId must match the ID given to the Status span
            // further down.
            this.HeadContent.Add(
                new RenderJQueryDocReadyDelegator(w =>
                {
                    w.Write("ServerDetailsPage.Init(");

                    w.WriteJson(
                        new
                        {
                            statusAjaxUrl = Ajax.GetUrl(GetServerStatus) + "?serverId=" + server.Server_Id,
                            statusContainerId = "server-status-container"
                        }
                    );

                    w.Write(");");
                })
            );

            var errorTable = new StyledTable(new StyledTableHeaderRow("Message", "Date"));
            foreach (var i in errorLog)
            {
                errorTable.Rows.Add(
                    new StyledTableRow(
                        new ModalHyperLink { InnerText = i.Message_Text, Href = Pages.Administration.ErrorLogs.ViewErrorLogEntryPage.BuildUrl(i.LogMessage_Id) },
                        new Span(WUtil.FormatUtcDateTime(i.Logged_Date))
                    )
                );
            }

            // With no log entries, one placeholder row spans both columns.
            if (errorLog.Count == 0)
            {
                errorTable.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("No errors reported for this server.") { ColumnSpan = 2 }
                    )
                );
            }

            // The Type row tries the agent's own description first, then the decryption-error
            // block, then "not configured". The Environments and Server Roles sections each show
            // their buttons or a "none" message depending on whether their list is empty.
            this.MainContent.Add(
                new BreadcrumbBanner { { "Admin", AdministrationOverviewPage.BuildUrl() }, { "Servers", ServerOverviewPage.BuildUrl() }, server.Server_Name },
                new ContentContainer(
                    new InfrastructureSyncWarningBox(),
                    new TwoColumnContainer(
                        rightColumn: new Div(
                            new VariableSummary(serverId: server.Server_Id)
                        ),
                        leftColumn: new TitledContainer(
                            heading: new TitledContainerHeading("Details", new ModalHyperLink(editServerPageUrl, "edit") { Visible = canManage && !BuildMasterConfig.InfrastructureSync.Enabled }),
                            content: new StyledTable(
                                new StyledTableRow("Name:", server.Server_Name),
                                new StyledTableRow("Type:", (object)agent?.GetDescription(server) ?? (encryptionSettingsCorrupt ? (object)InfoBlock.Error("decryption failed") : new RichDescription("not configured"))),
                                new StyledTableRow("Encryption:", tcpAgent?.EncryptionKey != null ? "AES" : tcpAgent?.SslRequired == true ? "SSL" : "None") { Visible = tcpAgent != null },
                                new StyledTableRow("Status:", new Span(GetServerStatusBlock(server)) { ID = "server-status-container" }),
                                new StyledTableRow("Environments:", new InlineButtonContainer(data.Environments_Extended.Select(e => new EnvironmentButtonLink(e)), new I("none") { Visible = data.Environments_Extended.Count == 0 }) { Small = true }
                                )
                            )
                        )
                    ),
                    new TitledContainer
                    (
                        new TitledContainerHeading("Server Roles", new ModalHyperLink(AssignServerRolesPage.BuildUrl(server.Server_Id), "assign roles") { Visible = canManage && !BuildMasterConfig.InfrastructureSync.Enabled }),
                        new StyledTable(
                            (
                                new StyledTableRow(
                                    new StyledTableCell(
                                        new InlineButtonContainer(data.ServerRoles_Extended.Select(r => new ServerRoleButtonLink(r))) { Small = true, Visible = data.ServerRoles_Extended.Count > 0 },
                                        new Span("This server does not have any assigned roles.") { Visible = data.ServerRoles_Extended.Count == 0 }
                                    )
                                )
                            )
                        )
                    ),
                    new TitledContainer("Server Errors", errorTable)
                    {
                        Visible = canManage
                    }
                )
            );
        }
        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();
            // Adds the side-by-side script resource after the base page resources.
            this.IncludeClientResource(this.GetSideBySideJavaScriptResource());
        }

        /// <summary>
        /// Ajax endpoint that returns JSON of the form {"html": ...} holding the rendered status
        /// block for the server in the serverId query argument.
        /// </summary>
        [AjaxMethod, WriteExceptionsAsText]
        private static async Task GetServerStatus(HttpContext context)
        {
            // int.Parse throws when serverId is missing or not numeric.
            var serverId = int.Parse(context.Request.QueryString["serverId"]);

            context.Response.ContentType = "application/json";

            // First() throws if the server no longer exists.
            var block = GetServerStatusBlock((await new DB.Context(false).Servers_GetServerAsync(serverId)).Servers.First());

            context.Response.Output.WriteJson(
                new { html = block.ToString() }
            );
        }
        /// <summary>
        /// Inactive servers always get a non-solid Information block labelled "Inactive", whatever
        /// their status code. For active ones, the code is matched case-insensitively to a block
        /// type; for example, a Ready code in any letter case gives Success.
        /// </summary>
        private static InfoBlock GetServerStatusBlock(global::Privobex.BuildMaster.Data.Tables.Servers server)
        {
            if (!server.Active_Indicator)
                return new InfoBlock("Inactive") { BlockType = InfoBlockType.Information, Solid = false };

            var code = server.ServerStatus_Code;
            var type = AH.Switch<string, InfoBlockType>(code, StringComparer.OrdinalIgnoreCase)
                .Case(Data.Domains.ServerStatus.Checking, InfoBlockType.Processing)
                .Case(Data.Domains.ServerStatus.Error, InfoBlockType.Error)
                .Case(Data.Domains.ServerStatus.Executing, InfoBlockType.Processing)
                .Case(Data.Domains.ServerStatus.ForcingUpdate, InfoBlockType.Processing)
                .Case(Data.Domains.ServerStatus.Locked, InfoBlockType.Warning)
                .Case(Data.Domains.ServerStatus.Outdated, InfoBlockType.Warning)
                .Case(Data.Domains.ServerStatus.Ready, InfoBlockType.Success)
                .Case(Data.Domains.ServerStatus.Unknown, InfoBlockType.Hint)
                .Case(Data.Domains.ServerStatus.Updating, InfoBlockType.Processing)
                .End();

            // The label comes from the code's display name, and only the Error status is drawn
            // solid.
            return new InfoBlock(Data.Domains.ServerStatus.GetName(code))
            {
                BlockType = type,
                Solid = code == Data.Domains.ServerStatus.Error
            };
        }
    }
}
