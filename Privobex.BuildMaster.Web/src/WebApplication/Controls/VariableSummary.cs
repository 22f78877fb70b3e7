/*
 * Shows the variables reachable from a scope in a titled table, with "bulk edit" and "add" links
 * for users allowed to manage variables. Each row shows a variable's value and either edit and
 * delete controls or a disabled icon, depending on whether it can be edited here. Deletion runs
 * through an AJAX method that checks permissions again on the server. Modal links and delete
 * buttons refresh this control when closed.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.WebApplication.Pages.Variables;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class VariableSummary : Div
    {
        /// <summary>
        /// Wraps the optional ids into a context; a null id leaves that part of the scope unset.
        /// </summary>
        public VariableSummary(int? environmentId = null, int? serverRoleId = null, int? serverId = null, int? applicationGroupId = null, int? applicationId = null, int? deployableId = null)
            : this(new SimpleBuildMasterContext(applicationGroupId: applicationGroupId, applicationId: applicationId, deployableId: deployableId, environmentId: environmentId, serverId: serverId, serverRoleId: serverRoleId))
        {
        }

        public VariableSummary(IBuildMasterContext context)
        {
            this.ID = "variable-summary";
            this.IsIdRequired = true;

            this.Classes.Add("variable-summary");

            // Editing requires manage permission. While infrastructure sync is enabled, it also
            // requires an application group, application, or deployable in the scope.
            bool canEdit = Util.Variables.UserCanManage(context) && 
                (!BuildMasterConfig.InfrastructureSync.Enabled ||
                context.ApplicationGroupId.HasValue || 
                context.ApplicationId.HasValue || 
                context.DeployableId.HasValue);

            // Variables are read from a copy of the given context.
            var variables = BuildMasterVariable.GetVariablesAccessibleFromScope(new SimpleBuildMasterContext(context));

            this.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Variables",
                        new Div(
                            new ModalHyperLink(EditJsonVariablesPage.BuildUrl(context), "bulk edit") {UpdateOnClose = this},
                            " | ",
                            new ModalHyperLink(CreateOrEditVariablePage.BuildUrl(context), "add") {UpdateOnClose = this}
                        )
                        {
                            // The heading links are hidden, not removed, when the user cannot
                            // edit.
                            Visible = canEdit
                        }
                    ),
                    new StyledTable(
                        variables.Select(v =>new VariableRow(v,this, canEdit)),
                        new StyledTableRow("There are no variables defined at the current scope. " + (canEdit ? "Use the \"add\" link in the upper-right corner of this box to add one." : ""))
                        {
                            Visible = !variables.Any()
                        }
                    )
                )
            );
        }

        /// <summary>
        /// A missing variable returns without error. Permissions are checked against the stored
        /// variable before it is deleted.
        /// </summary>
        [AjaxMethod]
        [ForceManualTaskValidation]
        private static void DeleteVariable(int variableId)
        {
            var v = DB.Variables_GetVariable(variableId);
            if (v == null)
                return;

            Util.Variables.ValidateManagePermissions(v);
            DB.Variables_DeleteVariable(variableId);
        }

        private sealed class VariableRow : StyledTableRow
        {
            public VariableRow(BuildMasterVariable variable, Div parent, bool canEdit)
            {
                // A row is editable here only when editing is allowed overall, the variable has a
                // single scope, and that scope includes no environment, server role, or server. A
                // server-scoped variable, for example, shows only the disabled icon.
                bool canActuallyEdit = canEdit && !variable.HasMultipleScopes && (variable.Scope & (BuildMasterVariableScope.Environment | BuildMasterVariableScope.ServerRole | BuildMasterVariableScope.Server)) == 0;
                // Sensitive values are never shown, only "(hidden)".
                string valueText = variable.Sensitive ? "(hidden)" : AH.CoalesceString(variable.UnprocessedValue, "(empty)");

                this.Cells.Add(new StyledTableCell(variable.Name));
                // The plain span and the edit link are both added, and exactly one is visible,
                // based on canActuallyEdit.
                this.Cells.Add(new StyledTableCell(
                    new Span(valueText) {Visible = !canActuallyEdit},
                    new ModalHyperLink(CreateOrEditVariablePage.BuildUrl((int)variable.Id), valueText) { Visible = canActuallyEdit, UpdateOnClose = parent }
                ));

                // The same flag chooses between the delete button and the disabled icon, whose
                // tooltip explains why.
                this.Cells.Add(new StyledTableCell(new ActionButtonContainer(
                    new SmallDeleteActionButton(ActionHandlerDirective.Create<int>(DeleteVariable, (int)variable.Id), "Deleting a variable may affect plan executions. Are you sure you want to delete this variable?") { Visible = canActuallyEdit, UpdateOnClose = parent },
                    new Span { Class = "icon delete disabled", Attributes = { { "title", "This variable value cannot be edited or deleted because either your account does not have permission or it has multiple scopes. Visit the Variables page to delete it." } }, Visible = !canActuallyEdit }
                )));
            }
        }
    }
}
