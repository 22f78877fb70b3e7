/*
 * Serves one modal for both creating and editing a role: with no RoleId it creates, otherwise it
 * loads the role's name and task ids and pre-selects them. Every SecuredTask enum value becomes a
 * checkbox, grouped under a heading that TaskInfo derives from the enum name and laid out by
 * GroupedTaskCheckBoxList. On save, the checked task ids go as a comma-separated string, with the
 * name, to one create-or-update stored procedure, which gets a null RoleId for a new role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [PageTitle("Edit Role")]
    [ModalPage]
    [CanonicalUrl("/administration/security/edit-role")]
    [SecuredTaskRequired(SecuredTask.AdminSecurity)]
    internal sealed class EditRoleModalPage : CanonicalPageBase
    {
        [QueryStringArgument(IsOptional = true)]
        public int? RoleId { get; set; }

        public static string BuildUrl(int? roleId = null)
        {
            return BuildBaseUrl<EditRoleModalPage>(Arg("RoleId", roleId));
        }

        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        protected override void CreateChildControls()
        {
            var txtRoleName = new ValidatingTextBox { Width = 300, Required = true, MaxLength = 50 };
            // Sorting by enum name before grouping fixes the order in which tasks are added to
            // each heading's list.
            var securedTasks = from t in Enum.GetValues(typeof(SecuredTask)).Cast<SecuredTask>()
                               orderby t.ToString()
                               select t;
            var ctlTasks = new GroupedTaskCheckBoxList();
            ctlTasks.AddTasks(from t in securedTasks
                              select new TaskInfo(t));

            var btnSave = new PostBackButtonLink
            {
                InnerText = this.RoleId == null ? "Create Role" : "Save Role"
            };
            btnSave.Click += (s, e) =>
            {
                // Stops the save when validation fails, such as an empty role name, which the
                // Required text box rejects.
                if (!this.IsValid) return;
                StoredProcs.Security_CreateOrUpdateRole(this.RoleId, txtRoleName.Text, ctlTasks.SelectedItemsCsv).Execute();
                this.CloseModalWindow();
            };

            // editing an existing role, set the values from the db
            if (this.RoleId != null)
            {
                var resultSet = StoredProcs.Security_GetRole(this.RoleId).Execute();
                // Single() throws unless exactly one role row matches, so a stale or wrong RoleId
                // fails here.
                var role = resultSet.Roles.Single();

                txtRoleName.Text = role.Role_Name;

                // Only task rows for this role are kept; their ids match the checkbox values,
                // which TaskInfo sets from the enum's integer value.
                var roleTasks = from t in resultSet.RoleTasks_Extended
                                where t.Role_Id == role.Role_Id
                                select t.Task_Id;

                ctlTasks.SelectTasks(from t in roleTasks
                                     select t);

            }

            // Set after the load so an edited role's title includes its name, e.g. "Edit
            // Developers Role".
            this.Title = this.RoleId == null ? "Create New Role" : "Edit " + txtRoleName.Text + " Role";
            this.MainContent.Add(
                new FormFieldGroup(
                    "Role",
                    "A role represents a group of tasks. Principals that are assigned a specific role may perform any tasks that belong to that role. Select the tasks for this role below.",
                    false,
                    new StandardFormField(
                        "Role Name:",
                        txtRoleName
                    )
                ),
                new Div(ctlTasks) { Class = "role-task-container" },
                new ActionButtonContainer(
                    new CloseModalButtonLink(),
                    btnSave
                )
            );
        }

        /// <summary>
        /// Holds one CheckBoxList per heading in innerLists and renders each as a task-list div
        /// with an H1 heading.
        /// </summary>
        private sealed class GroupedTaskCheckBoxList : Div
        {
            /// <summary>
            /// Joins the values of checked items across all groups, e.g. "3,7,12"; with nothing
            /// checked it is an empty string.
            /// </summary>
            public string SelectedItemsCsv
            {
                get
                {
                    return string.Join(",", from chkl in this.innerLists.Values
                                            from li in chkl.Items.Cast<ListItem>()
                                            where li.Selected
                                            select li.Value);
                }
            }

            public void SelectTasks(IEnumerable<int> taskIds)
            {
                foreach (var item in from chkl in this.innerLists.Values
                                     from li in chkl.Items.Cast<ListItem>()
                                     select li)
                {
                    // Item values are the task ids written by ToListItem, so they parse as ints.
                    // Items not in taskIds are left as they are rather than cleared.
                    if (taskIds.Contains(int.Parse(item.Value)))
                        item.Selected = true;
                }
            }

            public void AddTasks(IEnumerable<TaskInfo> tasks)
            {
                foreach (var task in tasks)
                {
                    if (!this.innerLists.ContainsKey(task.Heading))
                    {
                        var chklTasks = new CheckBoxList();
                        this.innerLists.Add(task.Heading, chklTasks);
                        chklTasks.Items.Add(task.ToListItem());
                    }
                    else
                    {
                        this.innerLists[task.Heading].Items.Add(task.ToListItem());
                    }
                }

                // EnsureChildControls runs CreateChildControls only once, so lists for headings
                // added by a later AddTasks call would not join Controls; the page calls this
                // once.
                this.EnsureChildControls();
            }

            /// <summary>
            /// Adding the lists to Controls places them in the page's control tree, which lets
            /// posted checkbox state reach them.
            /// </summary>
            protected override void CreateChildControls()
            {
                foreach (var ctl in this.innerLists.Values)
                {
                    this.Controls.Add(ctl);
                }
            }

            /// <summary>
            /// Renders innerLists directly rather than Controls, wrapping each list with its
            /// heading.
            /// </summary>
            protected override void Render(HtmlTextWriter writer)
            {
                foreach (var kv in this.innerLists)
                {
                    writer.Write(@"<div class=""task-list"">");
                    new H1(kv.Key).RenderControl(writer);
                    kv.Value.RenderControl(writer);
                    writer.Write(@"</div>");
                }
            }

            private Dictionary<string, CheckBoxList> innerLists = new Dictionary<string, CheckBoxList>(); 
        }

        private sealed class TaskInfo
        {
            public TaskInfo(SecuredTask task)
            {
                // An enum name such as Admin_ManageRoles splits at the first underscore into
                // heading and task name; a name without an underscore serves as both.
                var split = task.ToString().Split(new[] { '_' }, 2);

                // For AdminSecurity, which has no underscore, both heading and name become
                // "Administrator Security": the regex gives "Admin Security" and the Admin
                // replacement expands it.
                this.Heading = FormatPascalCaseWithReplacements(split[0]);
                this.Name = FormatPascalCaseWithReplacements(split.Length > 1 ? split[1] : split[0]);
                this.Id = (int)task;
            }

            private static string FormatPascalCaseWithReplacements(string value)
            {
                // The regex puts a space before each capital that does not start a word, so
                // "ManageRoles" becomes "Manage Roles". The replacements then turn "Re Run" into
                // "Re-Run" and "Build Master" back into "BuildMaster".
                return System.Text.RegularExpressions.Regex.Replace(value, "(\\B[A-Z])", " $1")
                    .Replace("Re ", "Re-")
                    .Replace("Admin", "Administrator")
                    .Replace(" Or ", " or ")
                    .Replace("Build Master", "BuildMaster");
            }

            public string Heading { get; private set; }
            public string Name { get; private set; }
            public int Id { get; private set; }

            public ListItem ToListItem()
            {
                return new ListItem(this.Name, this.Id.ToString());
            }
        }
    }
}
