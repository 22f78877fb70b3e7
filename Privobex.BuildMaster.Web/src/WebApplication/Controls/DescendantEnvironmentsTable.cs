/*
 * Renders a table of the environments below a chosen root in the environment tree. Each row holds
 * the environment's name link, a link showing its server count and a delete button. The
 * constructor builds the tree, picks the root node, then walks it depth-first through
 * AddRowsRecursive, which needs rootNode already set so it can skip the root and work out
 * indentation. If the walk adds nothing beyond the header, a single spanning placeholder row is
 * added instead.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Environments;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Environments;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

using StyledTable = Privobex.Web.Controls.StyledTable;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class DescendantEnvironmentsTable : StyledTable
    {
        private readonly EnvironmentTreeNode rootNode;

        public DescendantEnvironmentsTable(Environments_Extended rootEnvironment = null, bool includeInactive = false)
        {
            this.Rows.Add(new StyledTableHeaderRow("Name", "Servers", string.Empty));

            var tree = EnvironmentTree.Create(includeInactive);
            var node = tree.TryGetNode(rootEnvironment);
            // When TryGetNode returns null (for example for a null rootEnvironment), the tree's
            // own root is used, so the table covers the whole tree.
            this.rootNode = node ?? tree.Root;

            this.AddRowsRecursive(this.rootNode);

            // A count of 1 means only the header row added at the top of the constructor exists,
            // i.e. the walk produced no environment rows.
            if (this.Rows.Count == 1)
            {
                this.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no environments in this context.")
                        {
                            ColumnSpan = this.Rows[0].Cells.Count
                        }
                    )
                );
            }

            this.Classes.Add("descendant-environments");
        }

        private void AddRowsRecursive(EnvironmentTreeNode node)
        {
            // Skips the root node and any node without an environment, but its children are still
            // visited below. When the root has no environment, the `?.` yields null and every node
            // with an environment passes the ID check.
            if (node.Environment != null && node.Environment.Environment_Id != this.rootNode.Environment?.Environment_Id)
            {
                // Depth is relative to the root: direct children get 0. For example, with the root
                // at Depth 2, a child at Depth 3 gets 0 and a grandchild at Depth 4 gets 1, which
                // shows the "└ " marker and the class depth-1.
                var depth = node.Depth - this.rootNode.Depth - 1;

                this.Rows.Add(
                    new StyledTableRow(
                        new Span(
                            new Span("└ ") { Visible = depth > 0 },
                            new A(node.Environment.Environment_Name) { Href = EnvironmentPage.BuildUrl(node.Environment.Environment_Id) }
                        ),
                        new A(node.Environment.Servers_Count) { Href = ServerOverviewPage.BuildUrl(node.Environment.Environment_Id) },
                        new ActionButtonContainer(
                            new SmallDeleteButton { Href = DeleteEnvironmentPage.BuildUrl(node.Environment.Environment_Id) })
                        {
                            // Delete is offered only to users who may manage server instances, and
                            // only while infrastructure sync is disabled.
                            Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Server_Instances_Manage) && !BuildMasterConfig.InfrastructureSync.Enabled
                        }
                    )
                    {
                        Class = $"depth-{depth}"
                    }
                );
            }

            // Pre-order recursion, so each environment's row comes directly before the rows of its
            // descendants.
            foreach (var childNode in node.Children)
                this.AddRowsRecursive(childNode);
        }
    }
}
