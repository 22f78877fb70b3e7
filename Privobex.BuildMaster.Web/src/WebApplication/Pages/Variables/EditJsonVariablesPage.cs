/*
 * Lets a user edit, as JSON, the variables set at one scope. The scope is any mix of server,
 * server role, environment, application, application group and deployable ids from the query
 * string, or global when none is given. The JsonVariableEditor gets the same scope ids, and on
 * Save it reports added, updated and deleted variables. The page writes all of them in one
 * database transaction and closes the modal, or shows the error in an info box. The scope is
 * listed by name above the editor, and the privilege check picks which manage-variables task is
 * required from the kinds of ids present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.Data;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Variables
{
    [CanonicalUrl("/variables/edit-json")]
    [PageTitle("System Variables")]
    [ModalPage(Width = 720, Height = 600)]
    internal sealed class EditJsonVariablesPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Reads the environment, server role and server ids through the IVariableFunctionContext
        /// cast and the rest directly from the context, then forwards them positionally in the
        /// order the other overload declares.
        /// </summary>
        public static string BuildUrl(IBuildMasterContext context)
        {
            return BuildUrl(((IVariableFunctionContext)context).EnvironmentId, ((IVariableFunctionContext)context).ServerRoleId, ((IVariableFunctionContext)context).ServerId, context.ApplicationGroupId, context.ApplicationId, context.DeployableId);
        }
        /// <summary>
        /// Every id is optional. Each Arg name matches a query-string property below, so the page
        /// binds exactly the ids passed here.
        /// </summary>
        public static string BuildUrl(int? environmentId = null, int? serverRoleId = null, int? serverId = null, int? applicationGroupId = null, int? applicationId = null, int? deployableId = null)
        {
            return BuildUrl<EditJsonVariablesPage>(
                Arg("ServerId", serverId),
                Arg("ServerRoleId", serverRoleId),
                Arg("EnvironmentId", environmentId),
                Arg("ApplicationId", applicationId),
                Arg("ApplicationGroupId", applicationGroupId),
                Arg("DeployableId", deployableId)
            );
        }

        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ServerRoleId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationGroupId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? DeployableId { get; set; }

        protected override void CreateChildControls()
        {
            var ctlEditor = new JsonVariableEditor
            {
                ServerId = this.ServerId,
                ServerRoleId = this.ServerRoleId,
                EnvironmentId = this.EnvironmentId,
                ApplicationId = this.ApplicationId,
                ApplicationGroupId = this.ApplicationGroupId,
                DeployableId = this.DeployableId
            };

            // Stays hidden until a save fails.
            var ctlError = new InfoBox { Visible = false, BoxType = InfoBoxType.Error };

            var submitButton = new PostBackButtonLink(
                "Save",
                () =>
                {
                    try
                    {
                        // Diffs are computed from the editor before any database work starts.
                        var diffs = ctlEditor.GetVariableDifferences();
                        using (var context = new DB.Context())
                        {
                            // All creates, updates and deletes run inside one transaction.
                            // CommitTransaction is reached only after every step succeeds; an
                            // exception jumps straight to the catch block.
                            context.BeginTransaction();
                            // New variables take the page's scope ids, the editor's sensitivity
                            // flag and an evaluate indicator of No. They pass null as the last
                            // argument, where updates pass the existing Variable_Id. Values are
                            // stored as UTF-8 bytes.
                            foreach (var added in diffs.Added)
                            {
                                context.Variables_CreateOrUpdateVariable(
                                    added.Key,
                                    added.Value.TypeCode,
                                    PrivobexLib.UTF8Encoding.GetBytes(added.Value.Value),
                                    this.EnvironmentId,
                                    this.ServerRoleId,
                                    this.ServerId,
                                    this.ApplicationGroupId,
                                    this.ApplicationId,
                                    this.DeployableId,
                                    added.Value.Sensitive ? YNIndicator.Yes : YNIndicator.No,
                                    YNIndicator.No,
                                    null
                                );
                            }
                            // Updates keep the existing row's name, type code, scope ids, evaluate
                            // indicator and Variable_Id. Only the value and the sensitivity flag
                            // come from the edited JSON.
                            foreach (var updated in diffs.Updated)
                            {
                                context.Variables_CreateOrUpdateVariable(
                                    updated.Key.Variable_Name,
                                    updated.Key.ValueType_Code,
                                    PrivobexLib.UTF8Encoding.GetBytes(updated.Value.Value),
                                    updated.Key.Environment_Id,
                                    updated.Key.ServerRole_Id,
                                    updated.Key.Server_Id,
                                    updated.Key.ApplicationGroup_Id,
                                    updated.Key.Application_Id,
                                    updated.Key.Deployable_Id,
                                    updated.Value.Sensitive ? YNIndicator.Yes : YNIndicator.No,
                                    updated.Key.EvaluateVariables_Indicator,
                                    updated.Key.Variable_Id
                                );
                            }
                            // Deleted variables are removed by their existing id alone.
                            foreach (var deleted in diffs.Deleted)
                            {
                                context.Variables_DeleteVariable(deleted.Variable_Id);
                            }
                            context.CommitTransaction();
                        }

                        // Runs only after a successful commit, so a failed save leaves the modal
                        // open with the error shown.
                        this.CloseModalWindow();
                    }
                    catch (Exception ex)
                    {
                        // The box shows the exception message, prefixed with context text.
                        ctlError.Visible = true;
                        ctlError.Controls.Add(new SimpleHtml.P("There was an error saving the variables JSON: " + ex.Message));
                    }
                }
            );

            this.MainContent.Add(
                ctlError,
                new SlimFormField("Scope:", string.Join(", ", this.EnumerateScopeNames())),
                new SlimFormField("Variable JSON:", ctlEditor) { HelpText = JsonVariableEditor.HelpText },
                new ActionButtonContainer(
                    submitButton,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Yields one "Kind: name" label per supplied scope id, in fixed order, looking each name
        /// up from the database or the application cache. Because it is an iterator, the lookups
        /// run only when string.Join enumerates it. For example, ServerId=3 and ApplicationId=7
        /// yield the server label and then the application label, joined as "Server: …,
        /// Application: …".
        /// </summary>
        private IEnumerable<string> EnumerateScopeNames()
        {
            if (this.ServerId != null)
                yield return "Server: " + DB.Servers_GetServer(this.ServerId).Servers.First().Server_Name;

            if (this.ServerRoleId != null)
                yield return "Server role: " + DB.ServerRoles_GetServerRole(this.ServerRoleId).ServerRole_Name;

            if (this.EnvironmentId != null)
                yield return "Environment: " + DB.Environments_GetEnvironment(this.EnvironmentId).Environments_Extended.First().Environment_Name;

            if (this.ApplicationId != null)
                yield return "Application: " + ApplicationCache.GetApplication((int)this.ApplicationId).Application_Name;

            if (this.ApplicationGroupId != null)
                yield return "Application group: " + DB.ApplicationGroups_GetApplicationGroup(this.ApplicationGroupId).ApplicationGroup_Name;

            if (this.DeployableId != null)
                yield return "Deployable: " + DB.Applications_GetDeployable(this.DeployableId).First().Deployable_Name;

            // "Global" is yielded only when all six ids are null.
            if (new[] { this.ServerId, this.ServerRoleId, this.EnvironmentId, this.ApplicationId, this.ApplicationGroupId, this.DeployableId }.All(i => i == null))
                yield return "Global";
        }

        /// <summary>
        /// Picks the required task from the kinds of scope ids present. Application-only scopes
        /// need Variables_ManageApplication, infrastructure-only scopes need
        /// Variables_ManageInfrastructure, and anything else needs Variables_ManageGlobal.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            bool hasInfrastructureScope = this.ServerId != null || this.ServerRoleId != null || this.EnvironmentId != null;
            bool hasApplicationScope = this.ApplicationId != null || this.ApplicationGroupId != null || this.DeployableId != null;

            // Application-only scope: the application group and application ids are checked
            // together.
            if (!hasInfrastructureScope && hasApplicationScope)
            {
                int? appId = this.ApplicationId;
                // When only a deployable is given, its application id is looked up. If the
                // deployable is not found, appId stays null.
                if (appId == null && this.DeployableId != null)
                    appId = DB.Applications_GetDeployable(this.DeployableId).FirstOrDefault()?.Application_Id;

                if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Variables_ManageApplication, applicationGroupId: this.ApplicationGroupId, applicationId: appId))
                    throw new HttpException(403, "Access denied.");
                return;
            }

            // Infrastructure-only scope: the check passes the environment and server ids; the
            // server role id is not passed.
            if (hasInfrastructureScope && !hasApplicationScope)
            {
                if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Variables_ManageInfrastructure, environmentId: this.EnvironmentId, serverId: this.ServerId))
                    throw new HttpException(403, "Access denied.");
                return;
            }

            // Reached for an empty scope and also for mixed scopes. For example, EnvironmentId=2
            // with ApplicationId=5 sets both flags, skips both branches above and requires
            // Variables_ManageGlobal.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Variables_ManageGlobal))
                throw new HttpException(403, "Access denied.");
        }
    }
}
