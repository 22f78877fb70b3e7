/*
 * Shows one server's details page and the actions on its agent. CreateChildControls loads the
 * server row and its environments in one stored-procedure call. It then builds three two-column
 * tables and an action bar, and adds them to MainContent. Agent status arrives after the page
 * loads: AsyncServerStatus writes a script that posts to GetAgentStatusAsync, gets back JSON, and
 * shows or hides the agent buttons depending on the status code. ForceAgentUpdate and RestartAgent
 * are static delegate endpoints that read serverId from the query string, then redirect back here.
 * FileDownloadDialog wires a client-side file browser to FileTreeHandler, which returns the
 * agent's directory tree as nested lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Agents;
using Privobex.BuildMaster.Agents;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using VariableOverview = Privobex.BuildMaster.Web.WebApplication.Controls.VariableOverview;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("agents")]
    [Tag("servers")]
    internal sealed class Server : LegacyPageBase
    {
        /// <summary>
        /// The single row from the "Servers" table. It is assigned in CreateChildControls before
        /// any column is read, and every table below reads its columns from it.
        /// </summary>
        private DataRow server;

        public Server()
        {
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
            this.Title = "Server Overview";
        }

        /// <summary>
        /// The inline scripts from AsyncServerStatus and FileDownloadDialog call the $ function and
        /// $.ajax, so the page asks for the jq161 client script version.
        /// </summary>
        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161; }
        }

        /// <summary>
        /// Only EnvironmentsViewServers is needed to open the page. The edit, modify and agent
        /// actions each check their own task further down.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.EnvironmentsViewServers }; }
        }

        #region Private Members

        /// <summary>
        /// Parsed from the "serverId" query-string value on every read, so each use below reparses
        /// the same request value.
        /// </summary>
        private int ServerId
        {
            get { return this.parseQueryStringId("serverId", true); }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            DataTable envTable;
            // A single call returns two result tables, named "Servers" and "Environments" here, so
            // both are read from the one DataSet.
            DataSet ds = StoredProcs.Environments_GetServer(this.ServerId).ExecuteDataSet("Servers", "Environments");

            // The checks run in order: no row throws "Server not found"; a row marked as a server
            // group throws; only then is the row kept. So this page only ever renders a single
            // server.
            if (ds.Tables["Servers"].Rows.Count == 0)
                throw new InvalidOperationException("Server not found.");
            else if (ds.Tables["Servers"].Rows[0]["ServerGroup_Indicator"].Equals("Y"))
                throw new InvalidOperationException("The server ID being viewed is a server group.");
            else
                this.server = ds.Tables["Servers"].Rows[0];

            envTable = ds.Tables["Environments"];
            // Built from the same id. It is used only to test for IHostedAgent, which decides the
            // "Hosted" text and whether the agent buttons exist.
            var agent = Util.Agents.CreateAgentFromId(this.ServerId);


            // Replaces the constructor's default title, and is reused as the PageHeading text.
            this.Title = this.server["Server_Name"] + " Server";

            var ctlVariables = new VariableOverview
            {
                ServerId = this.ServerId,
                ReadOnly = true
            };

            var btnSetVariables = new OpenModalButtonLink
            {
                InnerText = "Set Variable Values",
                Href = SetVariableValuesPage.BuildUrl(null, null, serverId: this.ServerId),
                RefreshOnClose = true
            };
            // Visibility is decided in the button's PreRender rather than at construction, so
            // HasVariables is read when rendering is about to happen. With no variables, the "Set
            // Variable Values" button is hidden.
            btnSetVariables.PreRender += (_s, _e) =>
            {
                btnSetVariables.Visible = ctlVariables.HasVariables;
            };

            // The row order matters: row 0 is the header added by CreateTable, and row 1 is "Agent
            // Name", which is sized below. For Created and Modified, a user name that is not a
            // string (for example a DBNull) makes "as string" yield null, so "SYSTEM" is shown.
            var detailsTable = CreateTable("Server Details")
                    .AddRow()
                        .AddCell("Agent Name")
                        .AddCell(this.server["Agent_Name"].ToString())
                    .AddRow()
                        .AddCell("Agent Description")
                        .AddCell(this.server["Agent_Description"].ToString())
                    .AddRow()
                        .AddCell("Server ID")
                        .AddCell(this.server["Server_Id"].ToString())
                    .AddRow()
                        .AddCell("Active")
                        .AddCell(new StatusImg() { Status = ((string)this.server["Active_Indicator"] == "Y") ? StatusType.Success : StatusType.Failed },
                                new LiteralControl(((string)this.server["Active_Indicator"] == "Y") ? " Active" : " Inactive"))
                    .AddRow()
                        .AddCell("Created")
                        .AddCell(string.Format("{0:d} by {1}", this.server["CreatedOn_Date"], this.server["CreatedBy_User_Name"] as string ?? "SYSTEM"))
                    .AddRow()
                        .AddCell("Last Modified")
                        .AddCell(string.Format("{0:d} by {1}", this.server["ModifiedOn_Date"], this.server["ModifiedBy_User_Name"] as string ?? "SYSTEM"))
                    .AddRow()
                        .AddCell("Variables")
                        .AddCell(
                            ctlVariables,
                            new Div
                            {
                                Style = "margin-top: 10px; margin-bottom: 10px;",
                                Controls =
                                {
                                    btnSetVariables
                                }
                            }
                                    );

            // The edit row needs AgentModify and an agent name other than "Local Agent". The
            // comparison ignores case, so "local agent" is excluded too.
            if (WebUserContext.Current.IsAuthorizedForTask(SecuredTask.AgentModify) && (!this.server["Agent_Name"].ToString().Equals("Local Agent", StringComparison.OrdinalIgnoreCase)))
                detailsTable.AddRow()
                        .AddCell(new HyperLinkButton()
                        {
                            NavigateUrl = WUtil.RoutedUrl<EditServer>("serverId=" + this.ServerId),
                            Text = "Edit Details",
                            HyperLinkType = HyperLinkButton.HyperLinkTypes.ModalWindow,
                            WindowWidth = 750,
                            WindowHeight = 600,
                        });

            // Rows[1] is the first data row, "Agent Name", because Rows[0] is the header. The
            // widths set here size both columns.
            detailsTable.Rows[1].Cells[0].Width = 150;
            detailsTable.Rows[1].Cells[1].Width = 500;
            // LastCell is the "Edit Details" cell when that row was added, and otherwise the
            // Variables cell. Either way it gets padding and spans both columns.
            detailsTable.LastCell.Style[HtmlTextWriterStyle.Padding] = "10px 10px 10px 20px";
            detailsTable.LastCell.ColumnSpan = 2;

            var environmentsTable = CreateTable("Environments");
            // Each environment becomes one row holding a SecuredLink to Environment.aspx. The link
            // carries its environment id and the EnvironmentsViewEnvironments task.
            foreach (DataRow r in envTable.Rows)
            {
                environmentsTable.AddRow().AddCell(
                    new SecuredLink
                    {
                        Text = r["Environment_Name"].ToString(),
                        Tasks = new SecuredTask[] { SecuredTask.EnvironmentsViewEnvironments },
                        NavigateUrl = "/Administration/Environments/Environment.aspx?environmentId=" + r["Environment_Id"],
                        EnvironmentId = (int)r["Environment_Id"]
                    }
                );
            }

            // With no environments, a placeholder row spanning both columns keeps the table from
            // being empty.
            if (envTable.Rows.Count == 0)
                environmentsTable.AddRow().AddCell("This server is not associated with any environments.").ColSpanLastCell(2).PadLastCell();

            if (WebUserContext.Current.IsAuthorizedForTask(SecuredTask.EnvironmentsModifyServers))
                environmentsTable.AddRow().AddCell(
                    new HyperLinkButton
                    {
                        NavigateUrl = "/Administration/Environments/ServerEnvironments.aspx?serverId=" + this.ServerId,
                        Text = "Add or Remove from Environment",
                        HyperLinkType = HyperLinkButton.HyperLinkTypes.ModalWindow
                    }
                ).PadLastCell();

            // When the live status code equals any of these values, the agent action buttons stay
            // hidden after the status request returns.
            var agentStatus = new AsyncServerStatus(this.ServerId) { ButtonHidingStatuses = new[] { "FORCE", "CHKST", "UPDAT" } };

            var agentTable = CreateTable("Agent Status")
                    .AddRow()
                        .AddCell("Status")
                        .AddCell(agentStatus)
                    .AddRow()
                        .AddCell("Hosted")
                        .AddCell((agent is IHostedAgent) ? "Yes (an agent is installed on the remote server)" : "No (this agent runs from the local BuildMaster server)");

            // The buttons exist only for hosted agents and users allowed AgentModify. A non-hosted
            // agent shows the status and "Hosted: No" and nothing else.
            if (agent is IHostedAgent && WebUserContext.Current.IsAuthorizedForTask(SecuredTask.AgentModify))
            {
                // The static endpoints cannot see the page, so serverId is passed as a query
                // argument of the delegate URL and parsed there.
                var forceUpdateLink = new ButtonLink { Href = WUtil.CreateDelegateWithArgs(ForceAgentUpdate, "serverId", this.server["Server_Id"].ToString()), InnerText = "Force Agent Update" };
                var restartLink = new ButtonLink { Href = WUtil.CreateDelegateWithArgs(RestartAgent, "serverId", this.server["Server_Id"].ToString()), InnerText = "Restart Agent" };
                var viewAssemblyVersionsLink = new OpenModalButtonLink
                {
                    ModalWidth = 720,
                    ModalHeight = 600,
                    UpdateOnClose = this,
                    Href = WUtil.RoutedUrl<ServerAssemblyVersions>("serverId=" + this.ServerId),
                    InnerText = "View Assembly Versions",
                };

                // Registering the links makes the status script hide them at once, then show them
                // only if the returned status is not in ButtonHidingStatuses.
                agentStatus.ControlsToShowOnAjaxCompletion.Add(forceUpdateLink, restartLink, viewAssemblyVersionsLink);

                agentTable.AddRow().AddCell(new ActionButtonContainer(forceUpdateLink, restartLink, viewAssemblyVersionsLink)).ColSpanLastCell(2);
            }

            // Order on the page: heading, details, environments, agent status, then a bar holding
            // the server-scoped recipe picker and the file download link.
            this.MainContent.Add(
                new PageHeading { Title = this.Title, },
                detailsTable,
                environmentsTable,
                agentTable,
                new ActionButtonContainer(
                    new RecipePickerButton(RecipeScopes.Server)
                    {
                        RecipePropertyInfo = new RecipePropertyInfo { ServerId = this.ServerId }
                    },
                    new FileDownloadDialog
                    {
                        ServerId = this.ServerId,
                        Tasks = new[] { SecuredTask.AgentModify }
                    }
                )
            );
        }

        /// <summary>
        /// Every table starts with one header cell spanning two columns, so data rows are numbered
        /// from 1.
        /// </summary>
        private static BuildMasterStyledTable CreateTable(string title)
        {
            return new BuildMasterStyledTable().AddHeaderRow().AddHeaderCell(title).ColSpanLastCell(2);
        }

        #region Webmethods

        [SecuredTaskRequired(SecuredTask.AgentModify)]
        private static void ForceAgentUpdate(HttpContext context)
        {
            // int.Parse throws when serverId is missing or not numeric, so only links built by
            // this page succeed.
            var serverId = int.Parse(context.Request.QueryString["serverId"]);

            // The countdown is reset to zero before the status is written as "FORCE". The redirect
            // then reloads this page for the same server.
            CoreExConfig.AgentStatusUpdateCountdown = 0;
            StoredProcs.Environments_UpdateServerStatus(serverId, "FORCE").ExecuteNonQuery();

            context.Response.Redirect(WUtil.RoutedUrl<Server>("serverId=" + serverId));
        }

        [SecuredTaskRequired(SecuredTask.AgentModify)]
        private static void RestartAgent(HttpContext context)
        {
            var serverId = int.Parse(context.Request.QueryString["serverId"]);

            // The cast yields null for an agent that is not hosted. That makes the method throw
            // before Restart is called, and the stored status stays unchanged.
            var agent = Util.Agents.CreateAgentFromId(serverId) as IHostedAgent;
            if (agent == null)
                throw new InvalidOperationException(string.Format("Agent {0} is not an IHostedAgent and therefore cannot be restarted.", serverId));

            agent.Restart(HostedAgentContext.Instance);

            // The same steps as ForceAgentUpdate follow, but the stored status becomes "UNKWN".
            CoreExConfig.AgentStatusUpdateCountdown = 0;
            StoredProcs.Environments_UpdateServerStatus(serverId, "UNKWN").ExecuteNonQuery();

            context.Response.Redirect(WUtil.RoutedUrl<Server>("serverId=" + serverId));
        }

        #endregion

        #endregion

        /// <summary>
        /// A placeholder that loads the agent status after the page is rendered, so slow agents do
        /// not delay the page itself.
        /// </summary>
        private sealed class AsyncServerStatus : Control
        {
            private int serverId;

            public ControlCollection ControlsToShowOnAjaxCompletion { get; private set; }
            /// <summary>
            /// This must be set before child controls are created. If it is null, the Select call
            /// in CreateChildControls throws ArgumentNullException.
            /// </summary>
            public IEnumerable<string> ButtonHidingStatuses { get; set; }

            public AsyncServerStatus(int serverId)
            {
                this.serverId = serverId;
                this.ControlsToShowOnAjaxCompletion = new ControlCollection(this);
            }
            protected override void CreateChildControls()
            {
                // Format arguments: {0} is the status delegate URL, {1} a JavaScript condition,
                // and {2} a comma-joined jQuery selector. Script braces are doubled so
                // string.Format keeps them. For example, the statuses "FORCE", "CHKST" and "UPDAT"
                // give the condition "data.serverStatus != 'FORCE' && data.serverStatus != 'CHKST'
                // && data.serverStatus != 'UPDAT'". With no registered controls, {2} is empty and
                // hide/show match nothing. The element id is fixed, so the script targets a single
                // status element on the page.
                this.Controls.AddLiteral(@"
<div id=""ctlAsyncServerStatus"">Fetching live server status...</div>
<script type=""text/javascript"">
$(function(){{
    $('{2}').hide();
    $.ajax(
        '{0}', {{
        type: 'POST',
        dataType: 'json',
        success: function(data) {{
            $('#ctlAsyncServerStatus').html(data.serverStatusHtml);
            if ({1}) {{
                $('{2}').show(200);
            }} else {{
                $('{2}').hide();
            }}
        }},
        error: function() {{ 
            $('#ctlAsyncServerStatus').html('There was an error processing the asynchronous request.'); 
        }} }}
    );
}});
</script>
",
    WUtil.CreateDelegateWithArgs(GetAgentStatusAsync, "serverId", this.serverId.ToString()),
    string.Join(" && ", this.ButtonHidingStatuses.Select(status => "data.serverStatus != '" + status + "'")).ToString(),
    string.Join(",", this.ControlsToShowOnAjaxCompletion.Cast<Control>().Select(c => "#" + c.ClientID))
                        );
            }


            /// <summary>
            /// The ServerStatus control is rendered into a string through an HtmlTextWriter over a
            /// StringWriter. The JSON returns that HTML for display plus the raw status code, which
            /// the client script compares against ButtonHidingStatuses.
            /// </summary>
            private static void GetAgentStatusAsync(HttpContext ctx)
            {
                var serverId = int.Parse(ctx.Request.QueryString["serverId"]);
                var agent = Util.Agents.CreateAgentFromId(serverId);
                var statusCode = agent.GetAgentStatus(HostedAgentContext.Instance);

                var sb = new StringBuilder();
                using (var tw = new HtmlTextWriter(new StringWriter(sb)))
                    new ServerStatus() { StatusCode = statusCode, ServerID = serverId }.RenderControl(tw);

                Util.JavaScript.WriteJson(ctx.Response.Output, new { serverStatusHtml = sb.ToString(), serverStatus = statusCode });
            }
        }

        /// <summary>
        /// A secured link styled as a button. Its rendered script turns it into a file-browser
        /// launcher for one server.
        /// </summary>
        private class FileDownloadDialog : SecuredLink
        {
            public int ServerId { get; set; }

            public FileDownloadDialog()
            {
                this.Text = "Download File";
                this.Class = "button";

                // EnsureID fixes the ClientID that the script selects by. The cast means the
                // hosting page must implement IClientResourceManagerHost, or PreRender throws
                // InvalidCastException.
                this.PreRender += (_, _e) =>
                {
                    this.EnsureID();
                    ((IClientResourceManagerHost)this.Page).IncludeClientResource(ControlResources.inedobm_filetree);
                };
            }

            protected override void Render(System.Web.UI.HtmlTextWriter writer)
            {
                // When not visible, neither the link nor its script is written, so no browser is
                // wired up.
                if (!this.Visible)
                    return;

                base.Render(writer);

                // The server name is fetched at render time, only to build the browser title.
                var serverName = StoredProcs.Environments_GetServer(this.ServerId).ExecuteDataRow()["Server_Name"].ToString();

                writer.Write("<script type=\"text/javascript\">");

                writer.Write("$(function(){");

                // The plugin gets three arguments: the tree handler URL, the download delegate
                // URL, and an options object with the title.
                writer.Write("$('#{0}').inedobm_filedownloadbrowser(", this.ClientID);

                // The handler URL gets "?serverId=N" appended, and FileTreeHandler reads N from
                // its query string.
                writer.Write("'{0}?serverId={1}',", DynamicHttpHandling.GetProcessRequestDelegateUrl(ctx =>
                {
                    new FileTreeHandler().ProcessRequest(ctx);
                }), this.ServerId);

                writer.Write("'" + WUtil.CreateDelegateWithArgs(WUtil.Environments.DownloadRemoteFile, "serverId", this.ServerId.ToString()) + "'");

                // The title is passed through the JSON encoder so characters in the server name do
                // not break the JavaScript string literal.
                writer.Write(",{ browserTitle: '" + Util.JavaScript.JsonEncode("Browse files on " + serverName, true) + "'}");

                writer.Write(");});");

                writer.Write("</script>");
            }

            /// <summary>
            /// Handles directory requests for the File Upload Browser.
            /// </summary>
            private sealed class FileTreeHandler : IHttpHandler
            {
                /// <summary>
                /// The handler keeps no instance state, so one instance can serve many requests.
                /// </summary>
                public bool IsReusable
                {
                    get { return true; }
                }

                /// <summary>
                /// Content type is set before any work. Any exception becomes a 500 response whose
                /// body carries the exception message.
                /// </summary>
                public void ProcessRequest(HttpContext context)
                {
                    try
                    {
                        context.Response.ContentType = "text/html";
                        ProcessRequestInternal(context);
                    }
                    catch (Exception ex)
                    {
                        context.Response.StatusCode = 500;
                        context.Response.Write("An unexpected error occurred: " + ex.Message + ".");
                    }
                }

                private static void ProcessRequestInternal(HttpContext context)
                {
                    var request = context.Request;
                    var response = context.Response;

                    // jqueryFileTree POST variables
                    var providerId = Util.Int.ParseZ(request.Form["providerId"]);
                    var selectPath = request.Form["selectPath"];
                    var path = request.Form["path"];
                    // Any value other than exactly "FoldersAndFiles", including a missing one,
                    // selects folders-only mode.
                    var displayMode = (request.Form["displayMode"] == "FoldersAndFiles") ? SourceControlBrowser.DisplayModes.FoldersAndFiles : SourceControlBrowser.DisplayModes.Folders;

                    // Server Id for file locator ...
                    var serverId = Util.Int.ParseZ(request.QueryString["serverId"]);

                    // Source Control Provider ID, for getting the list of files/folders.
                    var sourceControlProviderId = Util.Int.ParseZ(request.QueryString["sourceControlProviderId"]);

                    // Make sure we main the right server ID if we are downloading from a group
                    var servers = StoredProcs.Environments_GetServersInGroup(serverId, "N").ExecuteDataRow();
                    // When the group query returns a row, its Server_Id replaces the requested id.
                    // Otherwise the id from the query string is used unchanged.
                    if (servers != null)
                    {
                        serverId = (int)servers["Server_Id"];
                    }

                    // The agent is disposed once the whole tree, including any nested fetches, has
                    // been written.
                    using (var agent = Util.Agents.CreateAgentFromId(serverId))
                    {
                        var fileOps = agent.GetService<IFileOperationsExecuter>();
                        // "path" is the folder listed at the top level. "selectPath" is passed on
                        // as the selection that the recursion expands toward and marks as
                        // selected. The lambda lets deeper folders be fetched on demand.
                        WriteDirectoryEntry(
                            new HtmlTextWriter(response.Output),
                            fileOps.GetDirectoryEntry(new GetDirectoryEntryCommand() { Path = path, IncludeRootPath = true }).Entry,
                            selectPath,
                            displayMode,
                            p => fileOps.GetDirectoryEntry(new GetDirectoryEntryCommand() { Path = p, IncludeRootPath = true }).Entry
                        );
                    }
                }

                private delegate DirectoryEntryInfo GetDirectoryEntryInfo(string path);

                /// <summary>
                /// Writes one hidden ul per directory level. A subdirectory is expanded when the
                /// selected path starts with its path, or when its listing already holds
                /// subdirectories. Wanted folders are refetched through dirhelper to get their
                /// contents. For example, selecting "C:\a\b" expands "C:\a" with a fetch, then
                /// "C:\a\b" inside it.
                /// </summary>
                private static void WriteDirectoryEntry(HtmlTextWriter writer, DirectoryEntryInfo dir, string path, SourceControlBrowser.DisplayModes displayMode, GetDirectoryEntryInfo dirhelper)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "jqueryFileTree");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                    writer.RenderBeginTag(HtmlTextWriterTag.Ul);

                    writer.Indent++;

                    foreach (var subDir in dir.SubDirectories)
                    {
                        bool wantedDir = !string.IsNullOrEmpty(path) && path.StartsWith(subDir.Path);
                        // A directory that is wanted or already has subdirectories gets the
                        // "directoryLoaded" class, and its children are written inline.
                        bool isLoaded = wantedDir || (subDir.SubDirectories != null && subDir.SubDirectories.Length > 0);

                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "directory collapsed" + (isLoaded ? " directoryLoaded" : ""));
                        writer.RenderBeginTag(HtmlTextWriterTag.Li);

                        writer.Indent++;
                        WriteDirectoryEntryLink(writer, subDir, path);

                        if (isLoaded)
                        {
                            writer.Indent++;
                            // Recursion depth follows the selected path, plus any subdirectories
                            // already present in fetched listings.
                            WriteDirectoryEntry(writer, wantedDir ? dirhelper(subDir.Path) : subDir, path, displayMode, dirhelper);
                            writer.Indent--;
                        }

                        writer.RenderEndTag();

                        writer.Indent--;
                    }

                    // Files are listed only in FoldersAndFiles mode, after the folders. The class
                    // carries the extension without its dot: "report.txt" gives "ext_txt", and a
                    // name with no extension gives "ext_".
                    if (displayMode == SourceControlBrowser.DisplayModes.FoldersAndFiles)
                    {
                        foreach (var subFile in dir.Files)
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Class, "file ext_" + Path.GetExtension(subFile.Name).TrimStart('.'));
                            writer.RenderBeginTag(HtmlTextWriterTag.Li);
                            writer.Indent++;
                            WriteDirectoryEntryLink(writer, subFile, path);
                            writer.RenderEndTag();
                            writer.Indent--;
                        }
                    }

                    writer.RenderEndTag();
                    writer.Indent--;
                }

                /// <summary>
                /// An entry gets the "selected" class only when its path equals the selected path
                /// exactly, using case-sensitive ordinal comparison. The full path goes in rel, the
                /// href is "#", and the name is HTML-encoded.
                /// </summary>
                private static void WriteDirectoryEntryLink(HtmlTextWriter writer, SystemEntryInfo entry, string path)
                {
                    if (!string.IsNullOrEmpty(path) && path.Equals(entry.Path))
                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "selected");

                    writer.AddAttribute(HtmlTextWriterAttribute.Rel, entry.Path);
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.WriteEncodedText(entry.Name);
                    writer.RenderEndTag();
                }
            }
        }
    }
}
