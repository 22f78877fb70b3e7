/*
 * Builds an administration page that lists environments in a drag-sortable table and lets users
 * filter, edit, delete, restore and create them. A filter snippet picks either active environments
 * only ("N") or active and deleted ones ("Y"). On Load, that choice goes to a stored procedure
 * that returns an environments table and a servers table, joined by Environment_Id. Each
 * environment becomes one row showing its name, its linked servers and its action buttons.
 * Dropping a dragged row calls SortEnvironments, which resequences the two environments involved.
 * SortEnvironmentsThenRedirect does the same, then redirects only to a return URL that IsLocalUrl
 * accepts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.HttpHandlers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using EnvironmentPage = Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Environments.EnvironmentPage;
using ModalHyperLink = Privobex.BuildMaster.Web.Controls.ModalHyperLink;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("environments")]
    internal sealed class Overview : LegacyPageBase
    {
        /// <summary>
        /// Calling EnsureChildControls in the constructor runs CreateChildControls at once, so the
        /// Load handler added there is attached before the page's Load event fires.
        /// </summary>
        public Overview()
        {
            this.Title = "Environments";
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
            this.EnsureChildControls();
        }

        protected override ResourceVersion TargetClientScriptVersion => PrivobexLibCR.Versions.jq152;
        protected override SecuredTask[] TasksPerformed => new[] { SecuredTask.ApplicationManage };

        [SecuredTaskRequired(SecuredTask.ApplicationManage)]
        [WriteExceptionsAsText]
        private static void SortEnvironments(HttpContext ctx)
        {
            // The sortable table's request arguments supply the moved row's Id, the SwappedId it
            // traded places with, and the Index slot; all three are strings.
            var args = new SortableStyledTable.HttpArgs(ctx);

            try
            {
                // Both ids are parsed with int.Parse, so a missing or non-numeric id throws here
                // and is wrapped below. For example, dropping environment 4 onto environment 7
                // runs the resequence with (4, 7).
                StoredProcs.Environments_ResequenceEnvironment(int.Parse(args.Id), int.Parse(args.SwappedId)).ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The rethrown exception names both ids and the slot, and keeps the original
                // exception as its inner exception.
                throw new Exception(
                    $"An unexpected error occurred while trying to resequence Env {args.Id} to Env {args.SwappedId} (in slot {args.Index}): {ex.Message}.",
                    ex);
            }
        }

        [SecuredTaskRequired(SecuredTask.ApplicationManage)]
        [WriteExceptionsAsText]
        private static void SortEnvironmentsThenRedirect(HttpContext ctx)
        {
            // The resequence always runs first. If the returnUrl query value fails IsLocalUrl, no
            // redirect is issued and the response is left as it is.
            SortEnvironments(ctx);
            var returnUrl = ctx.Request.QueryString["returnUrl"];
            if (IsLocalUrl(returnUrl))
                ctx.Response.Redirect(returnUrl);
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url.Any(c => char.IsControl(c) || char.IsWhiteSpace(c)))
                return false;
            if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
                return false;
            Uri parsed;
            return Uri.TryCreate(url, UriKind.Relative, out parsed);
        }

        protected override void CreateChildControls()
        {
            // The item values "N" and "Y" are passed unchanged as the first argument of the
            // environments stored procedure. "Y" also switches on the status icon in each row.
            var ctlActiveFilter = new ListSnippet
            {
                Items =
                {
                    new ListSnippetItem("active", "N"),
                    new ListSnippetItem("active and deleted", "Y")
                }
            };

            // Only elements matching "p.handle" start a drag. The table's sort callback is
            // SortEnvironments, so each drop resequences through the stored procedure. The third
            // header is blank because that column holds the action buttons.
            var tblEnvironments =
                new SortableStyledTable
                {
                    HandleSelector = "p.handle"
                }
                    .Set(t => t.MakeSortableDelegate = SortEnvironments)
                    .AddHeaderRow()
                    .AddHeaderCell("Environment")
                    .AddHeaderCell("Servers")
                    .AddHeaderCell(" ");

            this.Load += delegate
            {
                // The filter value is read when Load runs, not when the controls are built. The
                // two returned tables are named here so that the lookups below can refer to them
                // by name.
                var ds = StoredProcs.Environments_GetEnvironmentsAndServers(ctlActiveFilter.SelectedItem.Value, "Y").ExecuteDataSet("Environments", "EnvironmentServers_Extended");
                // This is the only relation added to the DataSet, so Relations[0] further down
                // refers to it. It lets each environment row fetch its own server rows.
                ds.Relations.Add(ds.Tables["Environments"].Columns["Environment_Id"], ds.Tables["EnvironmentServers_Extended"].Columns["Environment_Id"]);

                // The delegate is reassigned on every pass through the loop and called straight
                // away when the row is built, so it always reads the current env.
                Func<Control[]> getServersControl = null;

                foreach (DataRow env in ds.Tables["Environments"].Rows)
                {
                    getServersControl = delegate
                    {
                        var controls = new List<Control>();

                        var childRows = env.GetChildRows(env.Table.DataSet.Relations[0]);
                        for (int i = 0; i < childRows.Length; i++)
                        {
                            var server = childRows[i];

                            // A ", " literal is added before every server but hidden for the first
                            // one, so servers A, B and C render as "A, B, C".
                            controls.Add(
                                new LiteralControl
                                {
                                    Text = ", ",
                                    Visible = i > 0
                                }
                            );

                            // The server whose Server_Id equals 1 gets a disabled link. Rows with
                            // ServerGroup_Indicator "Y" link to the ServerGroup page; all other
                            // rows link to the server details page. Both links carry serverId in
                            // the query string.
                            controls.Add(
                                new SecuredLink
                                {
                                    Enabled = !server["Server_Id"].Equals(1),
                                    Tasks = new[] { SecuredTask.ServerManage },
                                    Text = (string)server["Server_Name"],
                                    NavigateUrl = server["ServerGroup_Indicator"].Equals("Y")
                                        ? WUtil.RoutedUrl<ServerGroup>("serverId=" + server["Server_Id"])
                                        : WUtil.RoutedUrl<Pages.Administration.Environments.Servers.ServerDetailsPage>("serverId=" + server["Server_Id"]),
                                }
                            );
                        }

                        return controls.ToArray();
                    };

                    // Each row is keyed by its Environment_Id string. The delete link shows only
                    // when Active_Indicator is "Y" and the undelete link only when it is "N", so a
                    // row never shows both.
                    tblEnvironments
                        .AddRow(env["Environment_Id"].ToString())
                            .AddCell(
                                new StatusImg
                                {
                                    Status = env["Active_Indicator"].Equals("Y") ? StatusType.Success : StatusType.NotApplicable,
                                    Visible = ctlActiveFilter.SelectedItem.Value.Equals("Y")
                                },
                                new LiteralControl(" "),
                                new Span((string)env["Environment_Name"])
                            ).WidthLastCell(Unit.Pixel(100))
                            .AddCell(getServersControl()).WidthLastCell(Unit.Pixel(360))
                            .AddCell(
                                new ActionButtonContainer(
                                    new SecuredLink
                                    {
                                        ImageUrl = "~/Resources/Images/Icons/smallediticon.svg",
                                        NavigateUrl = EnvironmentPage.BuildUrl((int)env["Environment_Id"]),
                                        Tasks = new[] { SecuredTask.ApplicationManage }
                                    },
                                    new ModalHyperLink
                                    {
                                        ImageUrl = "~/Resources/Images/Icons/smalldeleteicon.svg",
                                        ToolTip = "Delete this environment",
                                        NavigateUrl = $"DeleteEnvironment.aspx?environmentId={env["Environment_Id"]}",
                                        Visible = env["Active_Indicator"].Equals("Y"),
                                        ModalHeight = 300
                                    },
                                    new ImageTextHyperLink
                                    {
                                        ImageUrl = "~/Resources/Images/Icons/arrow_redo.png",
                                        Visible = env["Active_Indicator"].Equals("N"),
                                        NavigateUrl = WUtil.CreateDelegateWithArgs(WUtil.Environments.UndeleteEnvironment, "environmentId", env["Environment_Id"].ToString())
                                    },
                                    new DragHandle
                                    {
                                        ToolTip = "Drag-and-drop to re-order the default environment sequence"
                                    }
                                )
                            ).WidthLastCell(Unit.Pixel(150));
                }
            };

            // This button opens the add-environment form in a 300-pixel-high modal.
            var btnCreateNew = new OpenModalButtonLink
            {
                InnerText = "Create New Environment",
                Href = "AddNewEnvironment.aspx",
                ModalHeight = 300
            };

            // btnCreateNew is listed in ControlsToHide, so the upsell component controls whether
            // it appears. The warning text gives the limit as three environments.
            var upsell = new UpgradeOverview
            {
                WarningText = "The current license does not permit more than 3 environments.",
                PlusFeatureCode = "env",
                ControlsToHide = { btnCreateNew }
            };

            // Controls render in the order they are added here. The client script after the table
            // uses jQuery on the table's ClientID to set every row's last cell to 30px wide.
            this.MainContent.Add(
                new PageHeading
                {
                    Title = this.Title,
                    Description = "An Environment represent a stage of testing that applications can be promoted through (e.g. Integration, Testing, Staging, Production), and can consist of several dedicated servers, a single shared server, or no servers at all. In addition to serving as steps in a promotion workflow, privileges may be assigned to each environment so that one group (e.g. Developers) may be denied access to a specific environment (e.g. Production)."
                },
                upsell,
                new FilterString
                {
                    Snippets =
                    {
                        new TextSnippet{ Text = "Show all"},
                        ctlActiveFilter,
                        new TextSnippet{ Text = "environments." }
                    }
                },
                tblEnvironments,
                new RenderClientScriptDelegator(w =>  { w.Write("$('#{0} tr td:last-child').css('width','30px')", tblEnvironments.ClientID); }),
                new ActionButtonContainer(btnCreateNew)
            );
        }
    }
}
