/*
 * Builds the modal admin page that creates or edits a custom task, which is stored as a role. It
 * shows a name box, a description box and a checkbox list of every task, grouped under headings
 * taken from each task's name. If a RoleId is given, it first loads that role's name, description
 * and task ids with Security_GetRole and fills them in. The client script gets the ids of the name
 * box and info boxes plus the built-in names through one Init call. The save button writes the
 * name, description and a comma-separated list of task ids through Security_CreateOrUpdateRole,
 * clears the user cache and closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication;
using static Privobex.PrivobexLib;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [CanonicalUrl("/administration/security/customize-tasks/edit")]
    [PageTitle("Create Custom Task")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSecurity)]
    [ModalPage(MinimumWidth = 850, MinimumHeight = 600)]
    internal sealed class CreateOrEditTaskPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Optional query value: null means the page creates a new task, and any value means it
        /// edits that role.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? RoleId { get; set; }

        /// <summary>
        /// With no argument, the URL opens the page in create mode.
        /// </summary>
        public static string BuildUrl(int? roleId = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditTaskPage>(
                SimplePageBase.Arg(nameof(RoleId), roleId)
            );
        }

        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();
            // Adds the side-by-side script and style sheet to the base page's resources.
            this.IncludeClientResource(this.GetSideBySideJavaScriptResource());
            this.IncludeClientResource(this.GetSideBySideStyleSheetResource());
        }

        protected override void CreateChildControls()
        {
            var txtRoleName = new ValidatingTextBox
            {
                Required = true,
                MaxLength = 50
            };
            var txtRoleDesc = new ValidatingTextBox
            {
                TextMode = TextBoxMode.MultiLine
            };
            var ctlTasks = new GroupedTaskCheckBoxList();

            if (this.RoleId != null)
            {
                // Single throws unless exactly one role row comes back for the id.
                var data = StoredProcs.Security_GetRole(this.RoleId).Execute();
                var role = data.Roles.Single();

                txtRoleName.Text = role.Role_Name;
                txtRoleDesc.Text = role.Role_Description;
                // Checks only the boxes whose task ids appear in the role's extended task rows.
                ctlTasks.SelectTasks(from t in data.RoleTasks_Extended select t.Task_Id);
            }

            // Must come after the load so edit mode can use the stored name, for example "Edit
            // Deployers Task".
            this.Title = (this.RoleId != null) ? "Edit " + txtRoleName.Text + " Task": "Create New Task";

            // Passed to the client script unchanged, next to the name box id.
            var builtIns = new[] { "Administer", "Coordinate Releases", "Manage Application", "View Application", "Deploy to Environment" };
            // IsIdRequired on this and the next boxes gives them a ClientID that can be written
            // into the Init arguments.
            var ctlBuiltInInfobox = new InfoBox(
                InfoBoxType.Information,
                new B(),
                " is a built-in task. You can modify it, but note that future updates may change your ",
                "description or add additional attributes as features are added; so, as always, make sure to read the ",
                "upgrade notes before upgrading."
            )
            {
                IsIdRequired = true
            };
            var ctlNotAppScopable = new InfoBox(InfoBoxType.Information, "FYI: this task cannot be applied to a specific application because one of the checked attributes is not applicable at the application level.")
            {
                IsIdRequired = true
            };
            var ctlNotEnvScopable = new InfoBox(InfoBoxType.Information, "FYI: this task cannot be applied to a specific environment because one of the checked attributes is not applicable at the environment level.")
            {
                IsIdRequired = true
            };
            var ctlNotFeedScopable = new InfoBox(InfoBoxType.Information, "FYI: this task cannot be applied to a specific feed because one of the checked attributes is not applicable at the feed level.")
            {
                IsIdRequired = true
            };

            // At document ready this writes CreateOrEditTaskPage.Init({...}); as one JSON object
            // of control ids and the builtIns array.
            this.HeadContent.Add(new RenderJQueryDocReadyDelegator(w =>
            {
                w.Write("CreateOrEditTaskPage.Init(");
                Util.JavaScript.WriteJson(w,
                    new
                    {
                        txtRoleName = txtRoleName.ClientID,
                        ctlBuiltInInfobox = ctlBuiltInInfobox.ClientID,
                        builtIns,
                        ctlNotAppScopable = ctlNotAppScopable.ClientID,
                        ctlNotEnvScopable = ctlNotEnvScopable.ClientID,
                        ctlNotFeedScopable = ctlNotFeedScopable.ClientID
                    }
                );
                w.Write(");");
            }));

            this.MainContent.Add(
                ctlBuiltInInfobox,
                new SlimFormField("Name:", txtRoleName),
                new SlimFormField("Description:", txtRoleDesc),
                ctlTasks,
                ctlNotFeedScopable,
                ctlNotEnvScopable,
                ctlNotAppScopable,
                new ActionButtonContainer(
                    new PostBackButtonLink(
                        (RoleId != null) ? "Save Task" : "Create Task",
                        () =>
                        {
                            // If validation fails, for example an empty name or one longer than 50
                            // characters, nothing is saved and the modal stays open.
                            if (!this.IsValid)
                                return;

                            // In create mode RoleId is null, and the task ids go as text such as
                            // "3,7,12".
                            DB.Security_CreateOrUpdateRole(this.RoleId, txtRoleName.Text, txtRoleDesc.Text, ctlTasks.SelectedItemsCsv);
                            // Runs only after the write, so the cached user context is rebuilt
                            // with the changed role.
                            UserContext.InvalidateCache();

                            this.CloseModalWindow();
                        }
                    ),
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Task checkboxes in columns, with one column for each run of tasks that share a heading.
        /// </summary>
        private sealed class GroupedTaskCheckBoxList : Div
        {
            /// <summary>
            /// Links each checkbox to its task, for reading the selection and for preselecting
            /// tasks.
            /// </summary>
            private Dictionary<CheckBox, TaskInfo> taskCheckBoxes = new Dictionary<CheckBox, TaskInfo>();

            public GroupedTaskCheckBoxList()
            {
                this.Class = "role-task-container BuildMaster";

                // Sorting by the full name keeps tasks with the same prefix next to each other,
                // and the heading change check below needs that.
                var tasks = from t in DB.Security_GetTasks()
                            orderby t.Task_Name
                            select new TaskInfo(t);

                string lastTaskType = null;
                Div currentTaskCol = null;
                foreach (var task in tasks)
                {
                    // A new column with an H2 starts only when the heading differs from the
                    // previous task's heading, so the first task always opens one.
                    if (lastTaskType != task.Heading)
                    {
                        currentTaskCol = new Div { Class = "task-list" };
                        currentTaskCol.Controls.Add(new H2(task.Heading));
                        this.Controls.Add(currentTaskCol);
                    }

                    lastTaskType = task.Heading;

                    var chkTask = new SimpleCheckBox { Text = task.Name };
                    // At most one of the three scope flags is true, so each checkbox gets at most
                    // one data attribute and label class.
                    if (task.AppOnlyScopable)
                    {
                        chkTask.InputAttributes.Add("data-application-scopable", "true");
                        chkTask.LabelAttributes.Add("class", "application-scopable");
                    }
                    if (task.EnvOnlyScopable)
                    {
                        chkTask.InputAttributes.Add("data-environment-scopable", "true");
                        chkTask.LabelAttributes.Add("class", "environment-scopable");
                    }
                    if (task.AppEnvScopable)
                    {
                        chkTask.InputAttributes.Add("data-application-environment-scopable", "true");
                        chkTask.LabelAttributes.Add("class", "application-environment-scopable");
                    }

                    this.taskCheckBoxes.Add(chkTask, task);
                    currentTaskCol.Controls.Add(chkTask);
                }
            }

            /// <summary>
            /// Ids of the checked boxes joined with commas, in dictionary order, or an empty string
            /// when none is checked.
            /// </summary>
            public string SelectedItemsCsv => string.Join(",", from p in taskCheckBoxes where p.Key.Checked select p.Value.Id.ToString());

            /// <summary>
            /// Only ever checks boxes and never clears them, and ids with no matching checkbox are
            /// ignored. The outer loop enumerates taskIds once for each checkbox, so a deferred
            /// query is evaluated again each time.
            /// </summary>
            public void SelectTasks(IEnumerable<int> taskIds)
            {
                foreach (var entry in this.taskCheckBoxes)
                {
                    foreach (var taskId in taskIds)
                    {
                        if (entry.Value.Id == taskId)
                            entry.Key.Checked = true;
                    }
                }
            }

            private struct TaskInfo
            {
                public string Heading;
                public string Name;
                /// <summary>
                /// The task row is kept so the Id and scope properties can read from it.
                /// </summary>
                private Tasks task;

                public TaskInfo(Tasks task)
                {
                    this.task = task;
                    // Splits only at the first underscore, so the name needs at least one
                    // underscore. For example, "Admin_ManageSecurity" gives "Admin" and
                    // "ManageSecurity".
                    var components = task.Task_Name.Split(new[] { '_' }, 2);
                    this.Heading = FormatHeading(components[0]);
                    this.Name = FormatPascalCaseWithReplacements(components[1]);
                }

                /// <summary>
                /// Used as the key when matching and saving selections.
                /// </summary>
                public int Id => task.Task_Id;

                /// <summary>
                /// True when the task is scopable to applications but not to environments.
                /// </summary>
                public bool AppOnlyScopable
                {
                    get
                    {
                        return this.task.Application_Scopeable_Indicator && !this.task.Environment_Scopeable_Indicator;
                    }
                }
                /// <summary>
                /// True when the task is scopable to environments but not to applications.
                /// </summary>
                public bool EnvOnlyScopable
                {
                    get
                    {
                        return this.task.Environment_Scopeable_Indicator && !this.task.Application_Scopeable_Indicator;
                    }
                }
                /// <summary>
                /// True when the task is scopable to both.
                /// </summary>
                public bool AppEnvScopable
                {
                    get
                    {
                        return this.task.Application_Scopeable_Indicator && this.task.Environment_Scopeable_Indicator;
                    }
                }

                private static string FormatHeading(string value)
                {
                    // Expands "Admin" before spacing, so "Admin" becomes "Administration".
                    return FormatPascalCaseWithReplacements(value.Replace("Admin", "Administration"));
                }
                private static string FormatPascalCaseWithReplacements(string value)
                {
                    // Puts a space before each capital letter that is not at the start of a word,
                    // then applies fixed replacements. For example, "CreateOrEditReleases" becomes
                    // "Create Or Edit Releases" and then "Create or Edit Releases".
                    return Regex.Replace(value, @"(\B[A-Z])", " $1")
                        .Replace("Re ", "Re-")
                        .Replace("Build Master", "BuildMaster")
                        .Replace("Pro Get", "ProGet")
                        .Replace(" Or ", " or ");
                }
            }
        }
    }
}
