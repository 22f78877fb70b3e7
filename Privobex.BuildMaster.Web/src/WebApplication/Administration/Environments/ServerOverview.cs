/*
 * Builds the server administration page: it loads environments, environment-server links and
 * servers in one data set, then renders a filter bar, a table of servers, a table of server groups
 * and buttons to add either. Server groups always go to the groups table, while ordinary servers
 * must pass the status, environment and agent filters. The two static helpers build each row's
 * name link with its icon and the comma-separated environment links. A running count of shown
 * servers and a total that excludes groups drive the "Showing X of Y" note and the license check
 * that hides the add buttons.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers;
using Privobex.Data;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.ClientResources;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.BuildMaster.Web.Controls.ModalHyperLink;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("agents")]
    [Tag("servers")]
    internal sealed class ServerOverview : LegacyPageBase
    {
        public ServerOverview()
        {
            this.Title = "Servers";
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
            // Builds the control tree during Load, ahead of the point where the framework would
            // otherwise create it lazily.
            this.Load += (o, e) => { this.EnsureChildControls(); };
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq152; }
        }

        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ServerView }; }
        }

        /// <summary>
        /// Returning false skips the base license check. Licensing is applied only further down,
        /// where it hides the add buttons and shows a warning.
        /// </summary>
        public override bool PerformLicenseCheck
        {
            get { return false; }
        }

        protected override void CreateChildControls()
        {
            CoreExConfig.AgentStatusUpdateCountdown = 0;

            // The three names map the procedure's result sets, in order, to the tables read below.
            var envAndSvr = StoredProcs.Environments_GetEnvironmentsAndServers("N", "Y").ExecuteDataSet("Environments", "EnvironmentServers_Extended", "Servers");
            // With default constraints, this relation makes Server_Id unique in Servers. It also
            // requires every link row to name an existing server, or Add throws.
            envAndSvr.Relations.Add(envAndSvr.Tables["Servers"].Columns["Server_Id"], envAndSvr.Tables["EnvironmentServers_Extended"].Columns["Server_Id"]);

            var filter = new SlimFilter();
            var ddlServerStatus = new SlimFilterDropDown(filter)
            {
                ID = "ddlServerStatus",
                Items = { new ListItem("Any", "") }
            };
            // Status options are ordered by code, and each shows its display name from GetName.
            // The "Any" item's empty value means no status filter.
            ddlServerStatus.Items.AddRange(Privobex.BuildMaster.Data.Domains.ServerStatus.ToArray().OrderBy(s => s).Select(s => new ListItem(Privobex.BuildMaster.Data.Domains.ServerStatus.GetName(s), s)).ToArray());
            var ddlEnvironment = new SlimFilterDropDown(filter)
            {
                ID = "ddlEnvironment",
                Items = { new ListItem("Any", "") }
            };
            // Option values are environment ids as strings, and the environment filter parses them
            // back with int.Parse.
            ddlEnvironment.Items.AddRange(envAndSvr.Tables["Environments"].AsStrongTyped<Privobex.BuildMaster.Data.Tables.Environments>().Select(e => new ListItem(e.Environment_Name, e.Environment_Id.ToString())).ToArray());

            // Each non-empty value is matched as a prefix of a server's agent configuration, after
            // its opening tag text.
            var ddlAgentType = new SlimFilterDropDown(filter)
            {
                ID = "ddlAgentType",
                Items =
                {
                    new ListItem("Any", ""),
                    new ListItem("TCP", "BuildMaster.Extensibility.Agents.Tcp"),
                    new ListItem("SOAP", "BuildMaster.Extensibility.Agents.Soap"),
                    new ListItem("SSH", "BuildMasterExtensions.Linux.Agents.SshAgent")
                }
            };

            filter.Controls.Add(
                new H3("Server Filter:"),
                new Element("span") {InnerText = "Status:"}, ddlServerStatus,
                new Element("span") {InnerText = "Environment:"}, ddlEnvironment,
                new Element("span") {InnerText = "Agent:"}, ddlAgentType);

            // The servers table has five columns: name, status, agent, environments and an
            // unlabeled column for the delete link.
            var serversTable = new BuildMasterStyledTable();
            serversTable.Style.Add("clear", "right");
            serversTable.AddHeaderRow().AddHeaderCell("Server").AddHeaderCell("Status").AddHeaderCell("Agent").AddHeaderCell("Environments").AddHeaderCell("");

            var groupsTable = new BuildMasterStyledTable()
                .AddHeaderRow().AddHeaderCell("Server Group").AddHeaderCell("Environments").AddHeaderCell("");

            // totalServers starts at the full row count and drops by one for each group. With 10
            // rows and 3 groups it ends at 7, which counts only ordinary servers.
            var displayingServers = 0;
            var totalServers = envAndSvr.Tables["Servers"].Rows.Count;

            foreach (var server in envAndSvr.Tables["Servers"].AsStrongTyped<Privobex.BuildMaster.Data.Tables.Servers>())
            {
                // Groups bypass every filter, so they are listed whatever is selected.
                if (server.ServerGroup_Indicator == "Y")
                {
                    --totalServers;
                    // The delete link is hidden when the configuration contains the local agent
                    // marker. A null configuration is treated as empty, so the link stays visible.
                    groupsTable.AddRow().AddCell(GetServerLink(server)).AddCell(GetEnvironmentsControl(envAndSvr, server.Server_Id))
                        .AddCell(
                          new ActionButtonContainer(
                            new ModalHyperLink
                            {
                                CssClass = "SmallDeleteButton",
                                NavigateUrl = WUtil.RoutedUrl<DeleteServer>("serverId=" + server.Server_Id),
                                Visible =
                                  !(server.Agent_Configuration ?? string.Empty).Contains(@"Privobex.BuildMaster.Extensibility.Agents.Local.LocalAgent Assembly=""BuildMasterExtensions"""),
                                ModalHeight = 250
                            }));
                }
                else if (string.IsNullOrEmpty(ddlServerStatus.SelectedValue) || ddlServerStatus.SelectedValue == server.ServerStatus_Code)
                {
                    // A server passes the environment filter only if some link row pairs it with
                    // the selected id. With "3" selected, server 7 with links (7,2) and (7,3) is
                    // kept.
                    if (!string.IsNullOrEmpty(ddlEnvironment.SelectedValue)
                      && !envAndSvr.Tables["EnvironmentServers_Extended"].AsStrongTyped<EnvironmentServers_Extended>()
                        .Any(se => se.Server_Id == server.Server_Id && se.Environment_Id == int.Parse(ddlEnvironment.SelectedValue)))
                        continue;
                    if (!string.IsNullOrEmpty(ddlAgentType.SelectedValue)
                        && server.ServerGroup_Indicator == "Y")
                        continue;
                    // This skips the 7 characters of "<Agent " and compares the rest. The
                    // configuration must begin with that tag text followed by the chosen type
                    // name.
                    if (!string.IsNullOrEmpty(ddlAgentType.SelectedValue)
                        && server.ServerGroup_Indicator == "N"
                        && !server.Agent_Configuration.Substring("<Agent ".Length).StartsWith(ddlAgentType.SelectedValue))
                        continue;

                    // Counted only after all filters pass, so the total reflects rows actually
                    // added.
                    ++displayingServers;
                    serversTable.AddRow()
                        .AddCell(GetServerLink(server))
                        .AddCell(new Div
                        {
                            Style = "width: 100px;",
                            Controls = { new Privobex.BuildMaster.Web.Controls.ServerStatus() {ServerID = server.Server_Id, Title = server.Server_Name, StatusCode = server.ServerStatus_Code}}
                        })
                        .AddCell(server.Agent_Name.Replace(" Agent", ""))
                        .AddCell(GetEnvironmentsControl(envAndSvr, server.Server_Id))
                        .AddCell(
                          new ModalHyperLink
                          {
                              CssClass = "SmallDeleteButton",
                              NavigateUrl = WUtil.RoutedUrl<DeleteServer>("serverId=" + server.Server_Id),
                              Visible =
                                  !(server.Agent_Configuration ?? string.Empty).Contains(@"Privobex.BuildMaster.Extensibility.Agents.Local.LocalAgent Assembly=""BuildMasterExtensions""")
                          });
                }
            }

            // The message cell spans four columns of the five-column table.
            if (displayingServers == 0)
                serversTable.AddRow().AddCell("There are no servers or server groups that match the filter criteria.").ColSpanLastCell(4);

            var isAuthorizedForAction = WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ServerAddRemove);
            // If MaxServers is null, the lifted comparison yields false, so adding is disallowed.
            // Only ordinary servers count here, because groups were subtracted from totalServers.
            var licenseAllowsAdditional = (LicensingInformation.Instance.MaxServers > totalServers);
            // A count of 1 means only the header row exists, so no group was added.
            if (groupsTable.Rows.Count == 1)
                groupsTable.AddEmptyMessage("There are no server groups in the system.");

            var addNewServerGroup = new OpenModalButtonLink
                                        {
                                            Href = WUtil.RoutedUrl<Pages.Administration.Environments.Servers.EditServerGroupPage>(),
                                            InnerText = "Add New Server Group",
                                            Visible = (isAuthorizedForAction && licenseAllowsAdditional),
                                            ModalHeight = 260
                                        };
            // The upgrade control takes addNewServerGroup in ControlsToHide, so it can hide that
            // button along with showing its upgrade content.
            var upgradeOverview = new Privobex.BuildMaster.Web.Controls.UpgradeOverview
            {
                PlusFeatureCode = "sg",
                ControlsToHide = { addNewServerGroup }
            };


            // Controls render in the order added: the update script, heading, filter, license
            // warning, servers table, count note, add-server button, then the groups section.
            this.MainContent.Add(
                new InlineScriptResource { ResourceName = "Privobex.BuildMaster.Web.WebApplication.Administration.Environments.ServerUpdates.js", Replacements = new { serverAdded = "", updateInterval = 5 } },
                new PageHeading
                {
                    Title = this.Title,
                    Description = "A BuildMaster Agent must be installed on an external server before it may be added to BuildMaster. Server Licenses Available: "
                                  + (LicensingInformation.Instance.MaxServers != int.MaxValue ? (LicensingInformation.Instance.MaxServers ?? 0).ToString() : "unlimited")
                                  + " (" + envAndSvr.Tables["Servers"].Rows.Count + " in use)"
                },
                filter,
                new InfoBox { BoxType = InfoBox.InfoBoxTypes.Information, Controls = { new LiteralControl("The current license does not allow the addition of any more servers or server groups.") }, Visible = !licenseAllowsAdditional },
                serversTable,
                new P(string.Format("Showing {0} of {1} servers.", displayingServers, totalServers)) { Style = "text-align: right;", Visible = (displayingServers != totalServers) },
                new ActionButtonContainer(
                    new OpenModalButtonLink
                    {
                        Href = SelectAgentTypePage.BuildUrl(),
                        InnerText = "Add New Server",
                        Visible = (isAuthorizedForAction && licenseAllowsAdditional)
                ,
                        ModalHeight = 600
                        ,
                        ModalWidth = 750
                    }),
                new PageHeading
                {
                    Title = "Server Groups",
                    Description = "Server Groups can be used as a target for Actions in Deployment Plans.",
                },
                groupsTable,
                new ActionButtonContainer(addNewServerGroup),
                upgradeOverview);
        }

        /// <summary>
        /// Scans every environment-server row for each call and keeps the ones matching serverId.
        /// The result is an empty placeholder when the server has no environments.
        /// </summary>
        private static Control GetEnvironmentsControl(DataSet envAndSvr, int serverId)
        {
            var ph = new PlaceHolder();
            var first = true;
            foreach (DataRow srvr in envAndSvr.Tables["EnvironmentServers_Extended"].Rows)
            {
                if (serverId != (int)srvr["Server_Id"])
                    continue;
                // The first flag puts a separator before every link but the first, giving "A, B,
                // C".
                if (!first)
                    ph.Controls.Add(new LiteralControl(", "));
                else
                    first = false;
                // The link is a SecuredLink tied to EnvironmentView, and it targets the
                // environment page by id.
                ph.Controls.Add(new SecuredLink { Tasks = new[] { SecuredTask.EnvironmentView }, Text = srvr["Environment_Name"].ToString(), NavigateUrl = "/Administration/Environments/Environment.aspx?environmentId=" + srvr["Environment_Id"] });
            }
            return ph;
        }

        /// <summary>
        /// Builds the name link shared by both tables. The route and icon class depend on whether
        /// the row is a group and which agent it uses.
        /// </summary>
        private static Control GetServerLink(Privobex.BuildMaster.Data.Tables.Servers server)
        {
            var svr = new ImageTextHyperLink
            {
                NavigateUrl = WUtil.RoutedUrl<Pages.Administration.Environments.Servers.ServerDetailsPage>("serverId=" + server.Server_Id),
                Text = server.Server_Name,
                ImageLocation = ImageTextHyperLink.ImageLocations.LeftWithText
            };

            // Calling Equals on the literal means a null indicator falls to the else branch rather
            // than throwing.
            if ("Y".Equals(server.ServerGroup_Indicator))
            {
                // Groups link to the group page instead of the server details page set above.
                svr.NavigateUrl = WUtil.RoutedUrl<ServerGroup>("serverId=" + server.Server_Id);
                svr.Class = "ServerGroupIcon";
                svr.AlternateText = "Server Group";
                svr.ToolTip = "Server Group";
            }
            else
            {
                // A case-insensitive match on "Local Agent" marks the row as the BuildMaster
                // server itself and gives it its own icon.
                if (server.Agent_Name.Equals("Local Agent", StringComparison.OrdinalIgnoreCase))
                {
                    svr.Class = "PrimaryServerIcon";
                    svr.AlternateText = "BuildMaster Server";
                    svr.ToolTip = "BuildMaster Server";
                }
                else
                {
                    svr.Class = "ServerIcon";
                    svr.AlternateText = "Server";
                    svr.ToolTip = "Server";
                }
            }
            return svr;
        }
    }
}
