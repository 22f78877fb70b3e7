/*
 * A modal administration page creates or edits a security role, meaning a name plus a set of
 * secured tasks picked from check boxes. Every SecuredTask enum value becomes a TaskInfo, which is
 * grouped by its name prefix into one CheckBoxList per heading and rendered as headed blocks. When
 * RoleId is given, the role's name and tasks are loaded and pre-checked. On save, the checked task
 * ids are sent with the name to the database as comma-separated text, the user context cache is
 * invalidated and the modal closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [ModalPage(Height = 600)]
    [PageTitle("Edit Role")]
    [CanonicalUrl("/administration/security/edit-role")]
    [Tag("security")]
    [SecuredTaskRequired(SecuredTask.Admin_Manage_Users_And_Roles)]
    internal sealed class EditRolePage : BuildMasterPage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? RoleId { get; set; }

        /// <summary>
        /// Passing an id opens the page in edit mode. Leaving it null gives the create mode that
        /// the RoleId == null checks below select.
        /// </summary>
        public static string BuildUrl(int? roleId = null)
        {
            return BuildBaseUrl<EditRolePage>(Arg("RoleId", roleId));
        }

        protected override void CreateChildControls()
        {
            var txtRoleName = new ValidatingTextBox { Required = true, MaxLength = 50 };

            // The values are sorted by enum name, so the check boxes under each heading are listed
            // alphabetically by their full enum name.
            var sorted = Enum.GetValues(typeof(SecuredTask))
                .Cast<SecuredTask>()
                .OrderBy(t => t.ToString());

            var ctlTasks = new GroupedTaskCheckBoxList();
            ctlTasks.AddTasks(sorted.Select(t => new TaskInfo(t)));

            var btnSave = new PostBackButtonLink
            {
                InnerText = RoleId == null ? "Create Role" : "Save Role"
            };
            btnSave.Click += (s, e) =>
            {
                // The name box is required and capped at 50 characters. If validation fails,
                // nothing is written and the modal stays open.
                if (!IsValid)
                    return;

                // RoleId is passed through as is, null included, so one call serves both creating
                // and updating.
                DB.Security_CreateOrUpdateRole(RoleId, txtRoleName.Text, "", ctlTasks.SelectedItemsCsv);
                WebUserContext.InvalidateCache();

                this.CloseModalWindow();
            };

            if (RoleId != null)
            {
                // Single throws unless the result holds exactly one role, so an unknown id fails
                // here rather than showing an empty form.
                var roleInfo = StoredProcs.Security_GetRole(RoleId).Execute();
                var role = roleInfo.Roles.Single();

                txtRoleName.Text = role.Role_Name;

                // Only task rows belonging to the loaded role are kept, by matching on its id.
                var roleTasks = roleInfo.RoleTasks_Extended.Where(t => t.Role_Id == role.Role_Id);
                ctlTasks.SelectTasks(roleTasks.Select(t => t.Task_Id));
            }

            // In edit mode the title uses the name just loaded from the database.
            Title = RoleId != null ? "Edit " + txtRoleName.Text + " Role" : "Create New Role";

            this.MainContent.Add(
                new SlimFormField("Role name:", txtRoleName)
                {
                    HelpText = "A role represents a group of tasks. Principals that are assigned a specific role may perform any tasks that belong to that role. Select the tasks for this role below."
                },
                new Div(ctlTasks) { Class = "role-task-container" },
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }

        private sealed class GroupedTaskCheckBoxList : Div
        {
            /// <summary>
            /// Keyed by formatted heading. Each list holds the tasks whose enum names share that
            /// prefix.
            /// </summary>
            private Dictionary<string, CheckBoxList> innerLists = new Dictionary<string, CheckBoxList>();

            public string SelectedItemsCsv
            {
                get
                {
                    // For example, if the boxes with ids 3 and 7 are checked, this yields "3,7".
                    // If none are checked, it yields an empty string.
                    return string.Join(",", 
                        this.innerLists.Values
                        .SelectMany(chkl => chkl.Items.Cast<ListItem>())
                        .Where(li => li.Selected)
                        .Select(li => li.Value)
                    );
                }
            }

            public void SelectTasks(IEnumerable<int> taskIds)
            {
                foreach (var li in this.innerLists.Values.SelectMany(chkl => chkl.Items.Cast<ListItem>()))
                {
                    // Item values are always task ids written by ToListItem, so the parse
                    // succeeds. Ids that have no check box are ignored, and boxes that are already
                    // checked stay checked.
                    if (taskIds.Contains(int.Parse(li.Value)))
                        li.Selected = true;
                }
            }
            public void AddTasks(IEnumerable<TaskInfo> tasks)
            {
                foreach (var task in tasks)
                {
                    if (!this.innerLists.ContainsKey(task.Heading))
                    {
                        var chkl = new CheckBoxList();

                        this.innerLists.Add(task.Heading, chkl);
                        chkl.Items.Add(task.ToListItem());
                    }
                    else
                    {
                        this.innerLists[task.Heading].Items.Add(task.ToListItem());
                    }
                }

                // This runs after every task has been placed, so the child controls are created
                // with all headings present.
                this.EnsureChildControls();
            }

            protected override void Initialize()
            {
                foreach (var chkl in this.innerLists.Values)
                {
                    this.Controls.Add(chkl);
                }
            }
            protected override void RenderChildren(HtmlTextWriter writer)
            {
                // Each group is written as a task-list div holding an H1 heading followed by its
                // check boxes, rather than using the default child rendering.
                foreach (var kvp in this.innerLists)
                {
                    writer.Write("<div class=\"task-list\">");
                    new H1(kvp.Key).RenderControl(writer);
                    kvp.Value.RenderControl(writer);
                    writer.Write("</div>");
                }
            }
        }
        private sealed class TaskInfo
        {
            public TaskInfo(SecuredTask task)
            {
                // The name is split at the first underscore only, into the area prefix and the
                // remainder. An enum name with no underscore serves as both.
                var pieces = task.ToString().Split(new[] { '_' }, 2);
                // For Admin_Manage_Users_And_Roles, the prefix "Admin" becomes the heading
                // "Administration".
                Heading = FormatHeading(pieces[0]);
                Name = FormatPascalCaseWithReplacements(pieces.Length > 1 ? pieces[1] : pieces[0]);
                Id = (int)task;
            }

            public string Heading { get; private set; }
            public string Name { get; private set; }
            public int Id { get; private set; }

            public ListItem ToListItem()
            {
                // The value is the numeric id as text, which is what SelectTasks parses and
                // SelectedItemsCsv joins.
                return new ListItem(Name, Id.ToString());
            }

            private static string FormatHeading(string value)
            {
                return FormatPascalCaseWithReplacements(value.Replace("Admin", "Administration"));
            }
            private static string FormatPascalCaseWithReplacements(string value)
            {
                // Every capital letter that is not at a word start gets a space before it. For
                // example, "ReDeploy" becomes "Re Deploy" and then "Re-Deploy", "StartOrStop"
                // becomes "Start or Stop", and "BuildMaster" is split and then joined again.
                return Regex.Replace(value, @"(\B[A-Z])", " $1")
                    .Replace("Re ", "Re-")
                    .Replace(" Or ", " or ")
                    .Replace("Build Master", "BuildMaster");
            }
        }
    }
}
