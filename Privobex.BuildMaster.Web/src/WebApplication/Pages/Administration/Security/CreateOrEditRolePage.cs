/*
 * Builds a modal form that creates a role when no RoleId is in the query string and edits that
 * role otherwise. While building its controls it loads the role, if there is one, fills the name
 * and description boxes, and checks the role's tasks in a grouped checkbox list built from every
 * task in the database. On jQuery document ready a client script is started with the client ids of
 * the name box and three info boxes, plus the list of built-in names. On a valid postback the
 * name, description and checked task ids go to one create-or-update call, the privilege cache is
 * cleared and the modal closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using static Privobex.PrivobexLib.Util;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using System.Text.RegularExpressions;
using Privobex.Documentation;
using Privobex.Web.ClientResources;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using System.Web.UI;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
		[PageTitle("Create Role")]
	[SecuredTaskRequired(SecuredTask.Administer)]
	[ModalPage(MinimumWidth = 850, MinimumHeight = 600)]
	[CanonicalUrl("/administration/security/privileges/roles/edit")]
	internal sealed class CreateOrEditRolePage : BuildMasterSimplePage
	{
		/// <summary>
		/// A null roleId gives the create form; any other value opens that role for editing.
		/// </summary>
		public static string BuildUrl(int? roleId = null)
		{
			return HttpArgumentProvider.BuildUrl<CreateOrEditRolePage>(Arg("RoleId", roleId));
		}

		/// <summary>
		/// Optional; the page tests it against null to choose between create and edit mode.
		/// </summary>
		[QueryStringArgument(IsOptional=true)]
		public int? RoleId { get; set; }
		protected override void CreateChildControls()
		{
			var txtRoleName = new ValidatingTextBox()
			{
				Required = true,
				MaxLength = 50,
			};

			var txtRoleDesc = new ValidatingTextBox()
			{
				TextMode = TextBoxMode.MultiLine
			};
			var ctlTasks = new GroupedTaskCheckBoxList();

			// In edit mode the role is loaded before the title is set, so the title can use its
			// name. Single throws unless exactly one role row comes back, so an unknown id fails
			// here instead of showing an empty form.
			if (this.RoleId != null)
			{
				var data = StoredProcs.Security_GetRole(RoleId).Execute();
				var role = data.Roles.Single();

				txtRoleName.Text = role.Role_Name;
				txtRoleDesc.Text = role.Role_Description;
				// Checks the boxes whose task ids the role already holds.
				ctlTasks.SelectTasks(
					data.RoleTasks_Extended.Select(t => t.Task_Id)
				);
			}

			this.Title = RoleId == null ? "Create New Task" : "Edit " + txtRoleName.Text + " Task";

			var builtIns = new string[]
			{
				"Administer",
				"Coordinate Releases",
				"Manage Application",
				"View Application",
				"Deploy to Environment"
			};

			// IsIdRequired is set on all three info boxes because their ClientIDs are passed to
			// the client script below.
			var ctlBuiltInInfobox = new InfoBox(InfoBoxType.Info, new B(), " is a built-in task. You can modify it, but note that future updates may change your ", "description or add additional attributes as features are added; so, as always, make sure to read the ", "upgrade notes before upgrading.")
			{
				IsIdRequired = true,
			};
			var ctlNotAppScopable = new InfoBox(InfoBoxType.Info, "FYI: this task cannot be applied to a specific application because one of the checked attributes is only applicable at the environment or system level.")
			{
				IsIdRequired = true
			};
			var ctlNotEnvScopable = new InfoBox(InfoBoxType.Info, "FYI: this task cannot be applied to a specific environment because one of the checked attributes is only applicable at the application or system level.")
			{
				IsIdRequired = true
			};

			this.IncludeClientResource(this.GetSideBySideJavaScriptResource());

			// Writes CreateOrEditRolePage.Init({...}) to run on document ready. The JSON carries
			// the client ids of the name box and the info boxes, plus the built-in names, so the
			// script can find those elements.
			this.HeadContent.Add(
				new RenderJQueryDocReadyDelegator(w =>
				{
					w.Write("CreateOrEditRolePage.Init(");
					JavaScript.WriteJson(
						w,
						new
						{
							txtRoleNameID = txtRoleName.ClientID,
							infoBoxClientId = ctlBuiltInInfobox.ClientID,
							builtInTasks = builtIns,
							invalidAppScopeID = ctlNotAppScopable.ClientID,
							invalidEnvScopeID = ctlNotEnvScopable.ClientID,
						}
					);
					w.Write(");");
				})
			);
			MainContent.Add(
				ctlBuiltInInfobox,
				new SlimFormField("Name:", txtRoleName),
				new SlimFormField("Description:", txtRoleDesc),
				ctlTasks,
				ctlNotAppScopable,
				ctlNotEnvScopable,
				new ActionButtonContainer(
					new PostBackButtonLink(RoleId == null ? "Create Task" : "Save Task", (s, e) =>
					{
						// Stops on failed validation, such as an empty name, since txtRoleName is
						// Required. Nothing is saved and the modal stays open.
						if (!this.IsValid)
							return;

						// RoleId is null when creating. Tasks go as a comma-separated id list:
						// "3,7" when tasks 3 and 7 are checked, or an empty string when none are.
						DB.Security_CreateOrUpdateRole(
							RoleId,
							txtRoleName.Text,
							txtRoleDesc.Text,
							ctlTasks.SelectedItemsCsv
						);
						// Cleared after the save so cached user privileges pick up the role's new
						// tasks; only then does the modal close.
						WebUserContext.InvalidateCache();
						this.CloseModalWindow();
					}),
					new CloseModalButtonLink()
				)
			);
		}

		/// <summary>
		/// Shows every task as a checkbox, grouped under a heading taken from the part of its name
		/// before the first underscore, and remembers which task each box stands for.
		/// </summary>
		private sealed class GroupedTaskCheckBoxList : Div
		{
			/// <summary>
			/// Maps each checkbox to its task so that selection can be read and set by task id.
			/// </summary>
			private Dictionary<CheckBox, TaskInfo> taskCheckBoxes = new Dictionary<CheckBox, TaskInfo>();
			public string SelectedItemsCsv
			{
				get
				{
					return String.Join(",", taskCheckBoxes.Where(p => p.Key.Checked).Select(p => p.Value.Id.ToString()));
				}
			}

			/// <summary>
			/// Checks each box whose task id appears in taskIds and never unchecks any. Ids with no
			/// matching box are ignored, and taskIds is enumerated once per box.
			/// </summary>
			public void SelectTasks(IEnumerable<int> taskIds)
			{
				foreach (var pair in this.taskCheckBoxes)
				{
					foreach (var taskID in taskIds)
					{
						if (pair.Value.Id == taskID)
							pair.Key.Checked = true;
					}
				}
			}

			public GroupedTaskCheckBoxList()
			{
				this.Class = "role-task-container";

				// Sorting by the full task name keeps tasks with the same prefix together, so one
				// pass can open a new group each time the heading changes.
				var taskInfos = DB.Security_GetTasks()
					.OrderBy(t => t.Task_Name)
					.Select(t => new TaskInfo(t));

				string lastHeading = null;
				Div taskList = null;

				foreach (var task in taskInfos)
				{
					// The first task always starts a group because lastHeading begins as null, so
					// taskList is set before any checkbox is added to it.
					if (lastHeading != task.Heading)
					{
						taskList = new Div { Class = "task-list" };
						taskList.Controls.Add(new H2(task.Heading));
						this.Controls.Add(taskList);
					}
					lastHeading = task.Heading;

					var cb = new SimpleCheckBox { Text = task.Name };

					// The three flags never overlap: a box is marked application-only,
					// environment-only, or both; a task with neither indicator gets no marker
					// attributes.
					if (task.AppOnlyScopable)
					{
						cb.InputAttributes.Add("data-application-scopable", "true");
						cb.LabelAttributes.Add("class", "application-scopable");
					}
					if (task.EnvOnlyScopable)
					{
						cb.InputAttributes.Add("data-environment-scopable", "true");
						cb.LabelAttributes.Add("class", "environment-scopable");
					}
					if (task.AppEnvScopable)
					{
						cb.InputAttributes.Add("data-application-environment-scopable", "true");
						cb.LabelAttributes.Add("class", "application-environment-scopable");
					}

					this.taskCheckBoxes.Add(cb, task);
					taskList.Controls.Add(cb);
				}
			}

			/// <summary>
			/// Derives a heading and a display name from a task's name and exposes the task's id
			/// and scope flags.
			/// </summary>
			private struct TaskInfo
			{
				public string Heading;
				public string Name;

				private Tasks task;

				public TaskInfo(Tasks task)
				{
					// Assigning a default value first gives every field of the struct a value
					// before the constructor sets its own.
					this = new TaskInfo();
					this.task = task;

					// Splits at the first underscore only, so later underscores stay in the name;
					// every task name needs one, because taskInfo[1] is read unconditionally.
					// Example: "Admin_ManageUsers" gives heading "Administration" and name "Manage
					// Users".
					var taskInfo = task.Task_Name.Split(new[] { '_' }, 2);
					this.Heading = FormatHeading(taskInfo[0]);
					this.Name = FormatPascalCaseWithReplacements(taskInfo[1]);
				}

				public int Id
				{
					get { return task.Task_Id; }
				}

				public bool AppOnlyScopable
				{
					get
					{
						YNIndicator appScopable = task.Application_Scopeable_Indicator;
						return appScopable && !task.Environment_Scopeable_Indicator;
					}
				}
				public bool EnvOnlyScopable
				{
					get
					{
						YNIndicator envScopable = task.Environment_Scopeable_Indicator;
						return envScopable && !task.Application_Scopeable_Indicator;
					}
				}
				public bool AppEnvScopable
				{
					get
					{
						YNIndicator appScopable = task.Application_Scopeable_Indicator;
						YNIndicator envScopable = task.Environment_Scopeable_Indicator;
						return appScopable && envScopable;
					}
				}

				private static string FormatHeading(string value)
				{
					return FormatPascalCaseWithReplacements(value.Replace("Admin", "Administration"));
				}

				private static string FormatPascalCaseWithReplacements(string value)
				{
					// Inserts a space before each capital that is not at the start of a word, then
					// adjusts the result: "ReDeploy" becomes "Re Deploy" then "Re-Deploy",
					// "BuildMaster" is joined back together, and "ViewOrEdit" becomes "View or
					// Edit".
					var text = Regex.Replace(value, @"(\B[A-Z])", " $1");
					text = text.Replace("Re ", "Re-")
					.Replace("Build Master", "BuildMaster")
					.Replace(" Or ", " or ");

					return text;
				}
			}
		}
	}
}
