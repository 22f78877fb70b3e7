/*
 * Builds a modal form for creating or editing a repository monitor, and saves it back to the
 * database. When a monitor ID is in the query string, the stored record fills the common fields,
 * and its persisted XML is deserialized to pick and fill a type-specific extension editor.
 * Otherwise the monitor type from the query string chooses an empty editor. On Save, a new
 * instance of that type is filled from the editor, serialized, and stored along with the form
 * fields. Privilege checks run in two places: before the page is built, based on the monitor's
 * application, and again while the controls are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility.RepositoryMonitors;
using Privobex.BuildMaster.Extensibility.RepositoryMonitors;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Editors;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Quartz;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.RepositoryMonitors
{
    [PageTitle("Create Repository Monitor")]
    [CanonicalUrl("/administration/repository-monitors/edit")]
    [ModalPageAttribute(MinimumHeight = 500)]
    internal sealed class EditRepositoryMonitorPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        [QueryStringArgument(IsOptional = true)]
        public int? RepositoryMonitorId { get; set; }

        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type RepositoryMonitorType { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        /// <summary>
        /// The first overload opens an existing monitor by ID; the second opens an empty form for a
        /// monitor type, optionally preselecting an application.
        /// </summary>
        public static string BuildUrl(int repositoryMonitorId) => HttpArgumentProvider.BuildUrl<EditRepositoryMonitorPage>(Arg("RepositoryMonitorId", repositoryMonitorId));
        public static string BuildUrl(Type repositoryMonitorType, int? applicationId = null) => HttpArgumentProvider.BuildUrl<EditRepositoryMonitorPage>(Arg("RepositoryMonitorType", repositoryMonitorType), Arg("ApplicationId", applicationId));


        protected async override Task CreateChildControlsAsync()
        {
            var txtName = new SimpleInput
            {
                Required = true,
                MaxLength = 255,
                ServerValidate = v =>
                {
                    // Every listed monitor other than the current one counts as a clash, compared
                    // case-insensitively, so "Main" conflicts with "main". For a new monitor
                    // RepositoryMonitorId is null, so the inequality holds for every row and all
                    // existing names are checked.
                    if (DB.RepositoryMonitors_GetRepositoryMonitors(true).Any(m => m.RepositoryMonitor_Id != this.RepositoryMonitorId && string.Equals(m.RepositoryMonitor_Name, v, StringComparison.OrdinalIgnoreCase)))
                    {
                        return new ValidationResults(false, "Repository monitor names must be unique.");
                    }

                    return true;
                }
            };

            // The prefilled default is Quartz syntax for second 0 of every fourth minute.
            var txtCron = new SimpleInput
            {
                Required = true,
                Value = "0 0/4 * * * ?",
                ServerValidate =v =>
                {
                    try
                    {
                        // Parsing with Quartz's CronExpression is the only check; its exception
                        // message is shown to the user as the validation error.
                        _ = new CronExpression(v.Trim());
                        return true;
                    }
                    catch (Exception ex)
                    {
                        return new ValidationResults(false, ex.Message);
                    }
                }
            };

            // The "(local)" entry carries an empty value, so a monitor with no execution server
            // maps back to it when editing.
            var ddlServer = new SelectList(new[] { new SelectListItem("(local)", string.Empty) });
            var servers = await new DB.Context(false).Servers_GetServersAsync();
            ddlServer.Items.AddRange(
                from s in servers
                orderby s.Server_Name
                select new SelectListItem(s.Server_Name, s.Server_Id.ToString())
            );

            Privobex.BuildMaster.Data.Tables.RepositoryMonitors_Extended config = null;
            ExtensionEditor ctlEditor;
            ApplicationAndGroupPicker ddlApplicationsAndGroups;

            var chkActive = new SimpleCheckBox
            {
                Text = "Active",
                Checked = true
            };
            
            // Autocomplete offers plan names from the raft items; the field accepts any text, so a
            // name not in the list still passes.
            var txtPlan = new SimpleInput
            {
                IsIdRequired = true,
                DefaultText = "default",
                AutoCompleteValues = (from p in Privobex.BuildMaster.Rafts.RaftItems.GetItems(default, Privobex.Extensibility.RaftRepositories.RaftItemType.Plan)
                                      let name = p.Name
                                      orderby name
                                      select name
                                  ).ToList()
            };

            var txtBranchFilter = new SimpleInput
            {
                MaxLength = 255,
                DefaultText = "all branches",
                ServerValidate = v =>
                {
                    // A blank filter is accepted without parsing because blank means all branches.
                    if (string.IsNullOrWhiteSpace(v))
                        return true;

                    try
                    {
                        // Constructing a Regex throws on an invalid pattern, and that message
                        // becomes the validation error.
                        _ = new System.Text.RegularExpressions.Regex(v);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        return new ValidationResults(false, ex.Message);
                    }
                }
            };

            if (this.RepositoryMonitorId != null)
            {
                var data = await new DB.Context(false).RepositoryMonitors_GetRepositoryMonitorAsync(this.RepositoryMonitorId);
                config = data.RepositoryMonitors_Extended.FirstOrDefault();
                // A missing or deleted monitor ID ends the request with a 404 instead of showing
                // an empty form.
                if (config == null)
                    throw new HttpException(404, $"Repository monitor ID={this.RepositoryMonitorId} not found.");

                this.Title = "Edit " + config.RepositoryMonitor_Name + " Repository Monitor";

                var instance = Persistence.DeserializeFromPersistedObjectXml(config.RepositoryMonitor_Configuration);
                ctlEditor = RepositoryMonitorEditor.GetEditor(instance.GetType());
                ctlEditor.BindToInstance(instance);
                // Overwriting RepositoryMonitorType with the stored instance's real type keeps
                // Save creating the same type that was loaded. Any type given in the query string
                // is ignored when editing.
                this.RepositoryMonitorType = instance.GetType();

                txtName.Value = config.RepositoryMonitor_Name;
                txtCron.Value = config.CronExpression_Text;
                txtPlan.Value = config.Plan_Name;
                chkActive.Checked = config.Active_Indicator;
                // A null server ID becomes an empty string so that "(local)" is selected.
                ddlServer.SelectedValue = config.ExecuteOn_Server_Id?.ToString() ?? string.Empty;
                txtBranchFilter.Value = config.BranchFilter_Text;
            }
            else
            {
                // Titles come from the type's DisplayName attribute; without one, the default
                // "Create Repository Monitor" title from the page attribute stays.
                var displayName = this.RepositoryMonitorType.GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>()?.DisplayName;
                if (!string.IsNullOrWhiteSpace(displayName))
                    this.Title = "Create " + displayName + " Repository Monitor";

                ctlEditor = RepositoryMonitorEditor.GetEditor(this.RepositoryMonitorType);
            }

            bool adminUser = false;
            // Users who lack the global permission must hold the application-level permission for
            // the monitor's application or group. That argument is null when creating, since
            // config is only loaded when editing. The result decides the argument passed to the
            // picker.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManagePermissionsGlobal))
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManagePermissionsApplication, config?.ApplicationGroup_Id, config?.Application_Id, null, null);
                adminUser = true;
            }
            ddlApplicationsAndGroups = await ApplicationAndGroupPicker.CreateAsync(adminUser);

            // The query-string application is used only for a new monitor; a stored monitor uses
            // its own application first, then its group.
            if (config == null && this.ApplicationId != null)
            {
                ddlApplicationsAndGroups.SelectedApplicationId = this.ApplicationId;
            }
            else if (config?.Application_Id != null)
            {
                ddlApplicationsAndGroups.SelectedApplicationId = config.Application_Id;
            }
            else if (config?.ApplicationGroup_Id != null)
            {
                ddlApplicationsAndGroups.SelectedApplicationGroupId = config.ApplicationGroup_Id;
            }

            this.MainContent.Add(
                new AutoFormFieldTabs(),
                new SlimFormField("Name:", txtName),
                new SlimFormField("Run for application/group:", ddlApplicationsAndGroups),
                new SlimFormField("Schedule (cron format):", txtCron)
                {
                    HelpText = new LiteralHtml(@"This cron expression determines when the repository will be checked for changes. See the <a target=""_blank"" href=""https://www.quartz-scheduler.net/documentation/quartz-3.x/tutorial/crontrigger.html"">Quartz Documentation</a> for information about this format as well as examples."),
                    Category = "Advanced"
                },
                new SlimFormField("Run on server:", ddlServer)
                {
                    HelpText = "When specified, the repository monitor will use this server to connect to the remote repository.",
                    Category = "Advanced"
                },
                new SlimFormField("Plan:", txtPlan)
                {
                    HelpText = "Enter the name of a global or application-scoped deployment plan to execute when a new commit is detected in the repository. If not specified, a new build will be created in the latest release of each application in scope."
                },
                new SlimFormField("Active:", chkActive),
                new SlimFormField("Branch:", txtBranchFilter)
                {
                    HelpText = "Leave this blank to monitor all branches. Specify a regular expression to only monitor matching branches."
                },
                ctlEditor.EditorControl,
                new ActionButtonContainer(
                    new PostBackButtonLink
                    {
                        InnerText = "Save",
                        ClickAsync = async () =>
                        {
                            // A fresh instance is created rather than reusing the deserialized
                            // one. WriteToInstance must copy every editor value, because nothing
                            // from the stored object carries over.
                            var instance = Activator.CreateInstance(this.RepositoryMonitorType);
                            ctlEditor.WriteToInstance(instance);

                            var db = new DB.Context(false);
                            // Name, cron and text fields are trimmed before saving.
                            // RepositoryMonitorId is null when the page was opened for a new
                            // monitor, and holds the loaded ID otherwise.
                            await db.RepositoryMonitors_CreateOrUpdateRepositoryMonitorAsync(
                                txtName.Value.Trim(),
                                ddlApplicationsAndGroups.SelectedApplicationId,
                                ddlApplicationsAndGroups.SelectedApplicationGroupId,
                                Persistence.SerializeToPersistedObjectXml(instance),
                                txtCron.Value.Trim(),
                                chkActive.Checked,
                                AH.ParseInt(ddlServer.SelectedValue),
                                AH.NullIf(txtPlan.Value.Trim(),string.Empty),
                                AH.NullIf(txtBranchFilter.Value.Trim(), string.Empty),
                                this.RepositoryMonitorId
                            );

                            // The modal closes only after the save call completes; an exception
                            // from it leaves the dialog open.
                            this.CloseModalWindow();
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }
        void IPrivilegesValidator.ValidatePrivileges()
        {
            
            int? appId;
            if (RepositoryMonitorId != null)
            {
                // The application is looked up from the stored monitor. If that record is missing
                // or has no application, appId stays null and the stricter global permission is
                // required.
                appId = DB.RepositoryMonitors_GetRepositoryMonitor(RepositoryMonitorId).RepositoryMonitors_Extended.FirstOrDefault()?.Application_Id;
            }
            else
            {
                // For a new monitor the optional query-string application decides the scope;
                // without it, global permission is required.
                appId = ApplicationId;
            }
            if (appId == null)
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManagePermissionsGlobal);
            else
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManagePermissionsApplication, applicationId: appId);

        }
    }
}
