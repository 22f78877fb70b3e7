/*
 * Fills a drop-down with the environments the current user may manage, walking the environment
 * tree from its root, after a leading "(none)" item with an empty value.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Environments;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class EnvironmentPicker : SelectList
    {
        public EnvironmentPicker()
        {
            var tree = EnvironmentTree.Create(false);

            this.Items.Add(new SelectListItem("(none)", ""));

            this.AddItemsRecursive(tree.Root);
        }

        /// <summary>
        /// Adds each child the user may manage, grouped under its parent's name. The group is null
        /// for top-level children when the root has no environment. Recursion happens only through
        /// permitted nodes, so a denied environment also hides all of its descendants.
        /// </summary>
        private void AddItemsRecursive(EnvironmentTreeNode root, int depth = 0)
        {
            if (!root.Children.Any())
                return;

            void addItems(EnvironmentTreeNode node)
            {
                if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.Environments_ManageInEnvironment, node.Environment.Environment_Id))
                {
                    this.Items.Add(
                        new SelectListItem(node.Environment.Environment_Name, node.Environment.Environment_Id.ToString(), group: root.Environment?.Environment_Name)
                    );

                    this.AddItemsRecursive(node, depth + 1);
                }
            }

            // Children that have children of their own are listed first; the sort is stable, so
            // order within each set is kept.
            foreach (var item in root.Children.OrderBy(c => c.Children.Any() ? 0 : 1))
                addItems(item);
        }

        public int? SelectedEnvironmentId
        {
            get
            {
                return Privobex.AH.ParseInt(this.SelectedValue);
            }
            set
            {
                // A null id converts to an empty string, which selects the "(none)" item.
                this.SelectedValue = value.ToString();
            }
        }
    }
}
