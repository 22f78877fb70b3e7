/*
 * A modal page that creates a new plan action group or edits an existing one, depending on whether
 * a PlanActionGroupId query argument is supplied. The constructor sets up lazy loads so that one
 * stored-procedure call feeds the group row and its usage list, which the scope properties,
 * CreateChildControls and the click handlers all read. CreateChildControls builds the form and
 * wires a Save handler that writes through stored procedures and then closes the modal. When the
 * edited group's Plan_ActionGroup_Count is above one, the form also shows an info box with buttons
 * to edit the shared plan or unlink from it. Unlinking runs as a static delegate that copies the
 * group and its actions into a new group, deletes the old one, restores its sequence and redirects
 * back to this page for the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web;
using Privobex.Web.Controls;
using W = Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using static Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [ModalPage(Width = 650)]
    [Tag("actions")]
    [SecuredTaskRequired(SecuredTask.Applications_Deployment_Plans_AddPlans)]
    [Tag("deployment-plans")]
    [CanonicalUrl("/plans/edit-action-group")]
    internal sealed class CreateOrUpdateActionGroupPage : CanonicalPageBase, IScopedByApplication, IScopedByEnvironment
    {
        /// <summary>
        /// First PlanActionGroups_Extended row for PlanActionGroupId, or null when no id was given,
        /// in which case the page is in create mode.
        /// </summary>
        private Lazy<PlanActionGroups_Extended> plan;
        /// <summary>
        /// Applications and environments that use this group; read only when editing a shared
        /// group, to decide whether the user may edit the shared plan.
        /// </summary>
        private Lazy<List<PlanUsage_Slim>> planUsage;

        public CreateOrUpdateActionGroupPage()
        {
            // Both lazy fields below go through this one lazy, so Plans_GetPlanActionGroup runs at
            // most once per page instance, and only when either field is first read. If the result
            // holds no PlanActionGroups_Extended row, First() in the next lazy throws.
            var planInfo = new Lazy<Data.StoredProcedures.Plans_GetPlanActionGroup.Plans_GetPlanActionGroup_Output>(
                () => this.PlanActionGroupId == null ? null : StoredProcs.Plans_GetPlanActionGroup(this.PlanActionGroupId).Execute()
            );

            this.plan = new Lazy<PlanActionGroups_Extended>(
                () => planInfo.Value == null ? null : planInfo.Value.PlanActionGroups_Extended.First()
            );
            this.planUsage = new Lazy<List<PlanUsage_Slim>>(
                () => planInfo.Value == null ? null : planInfo.Value.PlanUsage_Slim.ToList()
            );
        }

        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq171; }
        }

        /// <summary>
        /// All three arguments are optional because the two BuildUrl overloads produce two shapes
        /// of URL: PlanActionGroupId alone for editing, or ApplicationId plus EnvironmentId for
        /// creating.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? PlanActionGroupId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }

        /// <summary>
        /// Prefers the loaded group's application over the query argument, falling back to the
        /// argument when no group is loaded or its Application_Id is null. For example,
        /// PlanActionGroupId=5 whose row has Application_Id 3, requested with ApplicationId=7,
        /// yields 3.
        /// </summary>
        int? IScopedByApplication.ApplicationId
        {
            get 
            {
                var plan = this.plan.Value;
                return (plan == null ? default(int?) : plan.Application_Id) ?? this.ApplicationId;
            }
        }
        /// <summary>
        /// Same precedence as the application scope: the loaded group's Environment_Id first, then
        /// the EnvironmentId query argument.
        /// </summary>
        int? IScopedByEnvironment.EnvironmentId
        {
            get
            {
                var plan = this.plan.Value;
                return (plan == null ? default(int?) : plan.Environment_Id) ?? this.EnvironmentId;
            }
        }

        /// <summary>
        /// URL for editing an existing plan action group.
        /// </summary>
        public static string BuildUrl(int planActionGroupId)
        {
            return BuildBaseUrl<CreateOrUpdateActionGroupPage>(Arg("PlanActionGroupId", planActionGroupId));
        }
        /// <summary>
        /// URL for creating a group in the given application and environment.
        /// </summary>
        public static string BuildUrl(int applicationId, int environmentId)
        {
            return BuildBaseUrl<CreateOrUpdateActionGroupPage>(Arg("ApplicationId", applicationId), Arg("EnvironmentId", environmentId));
        }

        /// <summary>
        /// Builds one of two forms. A null plan gives the create form; otherwise the edit form,
        /// which itself has shared and unshared variants. Click handlers capture the controls made
        /// here and run on postback against the controls this method rebuilds, so the controls must
        /// be created the same way on every request.
        /// </summary>
        protected override void CreateChildControls()
        {
            var plan = this.plan.Value;
            // .Value throws when neither the loaded group nor the query string supplies an
            // application id, so create-mode URLs need both ApplicationId and EnvironmentId.
            var applicationId = (plan?.Application_Id ?? this.ApplicationId).Value;
            var environmentId = (plan?.Environment_Id ?? this.EnvironmentId).Value;

            // The server list is scoped to the resolved environment; ShowNotSpecified lets a group
            // have no default server.
            var ddlServer = new ActionServerPicker
            {
                ID = "bm-action-group-server",
                ShowNotSpecified = true,
                EnvironmentId = environmentId
            };

            var txtActionGroupName = new ValidatingTextBox()
            {
                MaxLength = 50,
                DefaultText = "none"
            };

            var txtActionGroupDescription = new ValidatingTextBox()
            {
                Rows = 7,
                TextMode = TextBoxMode.MultiLine,
                DefaultText = "none"
            };

            // Both the application's own deployables and those imported from other applications
            // are offered in one list.
            var deployables = StoredProcs.Applications_GetDeployables(applicationId).Execute();
            var importedDeployables = StoredProcs.Applications_GetImportedDeployables(applicationId).Execute();

            var ddlDeployable = new DropDownList();
            // The first item has an empty value and stands for all deployables; the Save handlers
            // pass the selected value through Int.ParseN.
            ddlDeployable.Items.Add(new ListItem("(all deployables)", string.Empty));
            // Imported deployables are labelled with their source application, e.g. "Web (from
            // Shared)". Every item's value is the deployable id, so a stored Deployable_Id can be
            // selected again when editing.
            ddlDeployable.Items.AddRange(
                deployables.Select(
                    d => new ListItem(d.Deployable_Name, d.Deployable_Id.ToString())
                ).Concat(
                    importedDeployables.Select(
                        d => new ListItem(string.Format("{0} (from {1})", d.Deployable_Name, d.ImportedFrom_Application_Name), d.Deployable_Id.ToString())
                    )
                )
            );

            
            // Create mode: no PlanActionGroupId was given, so the ids come straight from the query
            // string.
            if (plan == null)
            {
                this.Title = "Create Action Group";

                // This branch reads the query arguments directly; they are the same values
                // resolved into applicationId and environmentId above, since plan is null here.
                var ctlPredicateTree = new PredicateEditor(this.ApplicationId.Value, this.EnvironmentId.Value)
                {
                    ID = "ctlPredicateTree"
                };

                var btnCreate = new PostBackButtonLink()
                {
                    InnerText = "Save"
                };
                // The new group is always created active, with no existing action group id,
                // sequence or execution id. An empty name or description is stored as null, and
                // predicates are serialized to XML only when a root predicate exists.
                btnCreate.Click += (s, e) =>
                {
                    // An invalid form skips the insert and leaves the modal open.
                    if (!this.IsValid)
                        return;

                    StoredProcs.Plans_CreatePlanActionGroup(
                        deployableId: Int.ParseN(ddlDeployable.SelectedValue),
                        environmentId: this.EnvironmentId,
                        applicationId: this.ApplicationId,
                        actionGroupId: null,
                        serverId: ddlServer.ServerId,
                        serverVariableName: ddlServer.ServerVariableName,
                        planActionGroupActive: Data.Domains.YN.Yes,
                        actionGroupName: txtActionGroupName.Text.NullIf(string.Empty),
                        actionGroupDescription: txtActionGroupDescription.Text.NullIf(string.Empty),
                        predicateConfiguration: ctlPredicateTree.RootPredicate == null ? null : Persistence.SerializeToPersistedObjectXml(ctlPredicateTree.RootPredicate),
                        planActionGroupSequence: null,
                        executionId: null
                    ).Execute();
                    base.CloseModalWindow(false);
                };

                // The deployable field is hidden when the application does not have more than one
                // deployable; the list still exists and its selection is still saved.
                this.MainContent.Add(
                    new SlimFormField("Execute for deployable:", ddlDeployable)
                    {
                        Visible = WUtil.Applications.HasMoreThan1Deployable(this.ApplicationId.Value)
                    },
                    new SlimFormField("Default server:", ddlServer)
                    {
                        HelpText = "Select the default server that any actions in this group set to run on the BuildMaster server will be proxied to instead."
                    },
                    new SlimFormField("Name:", txtActionGroupName),
                    new SlimFormField("Description:", txtActionGroupDescription),
                    new SlimFormField("Predicates:", ctlPredicateTree)
                    {
                        HelpText = "Predicates determine the circumstances in which an action group will execute, such as \"a variable must be set to a specific value.\" By default, all actions in an action group will execute if the group is marked active and its associated deployable is included in the release."
                    },
                    new ActionButtonContainer(
                        btnCreate,
                        new CloseModalButtonLink()
                    )
                );
            }
            else
            {
                // Edit mode: fields are filled from the loaded group before being shown.
                this.Title = "Edit Action Group Properties";

                // A group is treated as shared when its Plan_ActionGroup_Count is above one. This
                // flag picks which columns fill the form, how Save writes them back, and whether
                // the shared-plan info box appears.
                var shared = (plan.Plan_ActionGroup_Count > 1);

                // With a null Deployable_Id nothing is selected here, so the list stays on its
                // first item, "(all deployables)".
                if (plan.Deployable_Id != null)
                    ddlDeployable.SelectedValue = plan.Deployable_Id.ToString();

                // The stored Y/N indicator is converted through YNIndicator to a bool for the
                // checkbox; Save converts it back to a string the same way.
                var chkActive = new CheckBox
                {
                    Text = "Execute Actions in this group",
                    Checked = (bool)(Privobex.Data.YNIndicator)plan.Active_Indicator
                };

                // Unlike the create form, the predicate editor is built from the plan action group
                // id rather than from application and environment ids.
                var ctlPredicateTree = new PredicateEditor(this.PlanActionGroupId.Value)
                {
                    ID = "ctlPredicateTree"
                };

                // Filled by exactly one of the two branches below, then applied to the controls in
                // one place.
                string actionGroupName;
                string actionGroupDescription;
                string predicateConfiguration;
                int? serverId;
                string serverVaribleName;

                // Shared: the form shows the PlanActionGroup_-prefixed columns. If the Plan_
                // columns set a server or server variable, the picker offers an inherited choice
                // in place of not-specified, and the blank text boxes read "inherited".
                if (shared)
                {
                    if (plan.Plan_Server_Id != null || plan.Plan_Server_Variable_Name != null)
                    {
                        ddlServer.ShowNotSpecified = false;
                        ddlServer.ShowInherited = true;
                    }

                    txtActionGroupName.DefaultText = "inherited";
                    txtActionGroupDescription.DefaultText = "inherited";

                    actionGroupName = plan.PlanActionGroup_ActionGroup_Name;
                    actionGroupDescription = plan.PlanActionGroup_ActionGroup_Description;
                    predicateConfiguration = plan.PlanActionGroup_Predicate_Configuration;
                    serverId = plan.PlanActionGroup_Server_Id;
                    serverVaribleName = plan.PlanActionGroup_Server_Variable_Name;
                }
                else
                {
                    // Not shared: the form shows the Plan_-prefixed columns.
                    actionGroupName = plan.Plan_ActionGroup_Name;
                    actionGroupDescription = plan.Plan_ActionGroup_Description;
                    predicateConfiguration = plan.Plan_Predicate_Configuration;
                    serverId = plan.Plan_Server_Id;
                    serverVaribleName = plan.Plan_Server_Variable_Name;
                }

                ddlServer.ServerId = serverId;
                ddlServer.ServerVariableName = serverVaribleName;
                txtActionGroupName.Text = actionGroupName;
                txtActionGroupDescription.Text = actionGroupDescription;
                // The stored XML is deserialized and cast to PredicateBase; a null configuration
                // leaves the editor empty.
                if (predicateConfiguration != null)
                    ctlPredicateTree.RootPredicate = (PredicateBase)Persistence.DeserializeFromPersistedObjectXml(predicateConfiguration);

                var btnSave = new PostBackButtonLink()
                {
                    InnerText = "Save"
                };
                // The active flag and the deployable are always written to the plan action group
                // row. Where the other fields go depends on the shared flag, captured when the
                // form was built.
                btnSave.Click += (s, e) =>
                {
                    if (!this.IsValid)
                        return;

                    // Shared: name, description, predicates and server are all stored on the plan
                    // action group row.
                    if (shared)
                    {
                        StoredProcs.Plans_UpdatePlanActionGroup(
                            planActionGroupId: this.PlanActionGroupId,
                            planActionGroupActive: (string)(Privobex.Data.YNIndicator)chkActive.Checked,
                            actionGroupName: txtActionGroupName.Text.NullIf(string.Empty),
                            actionGroupDescription: txtActionGroupDescription.Text.NullIf(string.Empty),
                            predicateConfiguration: ctlPredicateTree.RootPredicate == null ? null : Persistence.SerializeToPersistedObjectXml(ctlPredicateTree.RootPredicate),
                            serverId: ddlServer.ServerId,
                            serverVariableName: ddlServer.ServerVariableName,
                            deployableId: Int.ParseN(ddlDeployable.SelectedValue)
                        ).Execute();
                    }
                    else
                    {
                        // Not shared: the plan action group row receives only the active flag and
                        // deployable, with its other fields passed as null.
                        StoredProcs.Plans_UpdatePlanActionGroup(
                            planActionGroupId: this.PlanActionGroupId,
                            planActionGroupActive: (string)(Privobex.Data.YNIndicator)chkActive.Checked,
                            actionGroupName: null,
                            actionGroupDescription: null,
                            predicateConfiguration: null,
                            serverId: null,
                            serverVariableName: null,
                            deployableId: Int.ParseN(ddlDeployable.SelectedValue)
                        ).Execute();

                        // The remaining fields are then written to the action group identified by
                        // plan.Plan_Id, through a separate procedure call after the one above.
                        StoredProcs.Plans_UpdateActionGroup(
                            actionGroupId: plan.Plan_Id,
                            actionGroupName: txtActionGroupName.Text.NullIf(string.Empty),
                            actionGroupDescription: txtActionGroupDescription.Text.NullIf(string.Empty),
                            predicateConfiguration: ctlPredicateTree.RootPredicate == null ? null : Persistence.SerializeToPersistedObjectXml(ctlPredicateTree.RootPredicate),
                            serverId: ddlServer.ServerId,
                            serverVariableName: ddlServer.ServerVariableName
                        ).Execute();
                    }

                    base.CloseModalWindow(false);
                };

                // Links to the shared plan's own editor, keyed by Plan_Id. It may be hidden below
                // by the permission checks.
                var btnEditSharedPlan = new ButtonLink
                {
                    InnerText = "Edit Shared Plan",
                    Href = EditSharedPlanPage.BuildUrl(plan.Plan_Id)
                };
                var btnUnlinkPlan = new ButtonLink
                {
                    InnerText = "Unlink From Shared Plan",
                    Class = "buttonMinor",
                    Visible = this.PlanActionGroupId != null
                };
                // The link targets UnlinkPlanActionGroup as a delegate URL that carries the plan
                // action group id as the planActionGroupId argument the delegate reads.
                btnUnlinkPlan.Href = WUtil.CreateDelegateWithArgs(UnlinkPlanActionGroup, "planActionGroupId", this.PlanActionGroupId.ToString());
                // Returning the confirm result from onclick cancels navigation when the user
                // declines.
                btnUnlinkPlan.Attributes["onclick"] = "return confirm('Are you sure you want to unlink this plan from its parent shared plan? This cannot be undone.');";

                // The info box and its two buttons are added only for shared groups.
                if (shared)
                {
                    var actionButtonContainer = new ActionButtonContainer(
                        btnUnlinkPlan,
                        btnEditSharedPlan
                    );

                    // Each false result hides the edit button and no result makes it visible
                    // again, so it stays visible only if every check passes.
                    Action<bool> checkVisibility = p =>
                    {
                        if (!p)
                            btnEditSharedPlan.Visible = false;
                    };

                    // One deferred AddPlans check is registered per application and environment
                    // pair using this group, each reporting to checkVisibility.
                    foreach (var appEnv in this.planUsage.Value)
                    {
                        WebUserContext.DeferredCanPerformTask(
                            checkVisibility,
                            SecuredTask.Applications_Deployment_Plans_AddPlans,
                            applicationId: appEnv.Application_Id,
                            environmentId: appEnv.Environment_Id
                        );
                    }

                        // The shared form is the unshared form below with the info box placed
                        // first; deployable visibility is judged by the loaded group's
                        // application.
                        this.MainContent.Add(
                        new W.InfoBox(
                            W.InfoBox.InfoBoxTypes.CircaAdmin,
                            new P("This action group has been shared and has multiple instances in BuildMaster."),
                            actionButtonContainer
                        )
                        {
                            Visible = shared
                        },
                        new SlimFormField("Execute for deployable:", ddlDeployable)
                        {
                            Visible = WUtil.Applications.HasMoreThan1Deployable(this.plan.Value.Application_Id)
                        },
                        new SlimFormField("Execute on server:", ddlServer)
                        {
                            HelpText = "This server will be the default server used to execution actions within this group; individual actions may override this setting."
                        },
                        new SlimFormField("Enabled:", chkActive),
                        new SlimFormField("Name:", txtActionGroupName),
                        new SlimFormField("Description:", txtActionGroupDescription),
                        new SlimFormField("Predicates:", ctlPredicateTree)
                        {
                            HelpText = "Predicates determine the circumstances in which an action group will execute, such as \"a variable must be set to a specific value.\" By default, all actions in an action group will execute if the group is marked active and its associated deployable is included in the release."
                        },
                        new ActionButtonContainer(
                            btnSave,
                            new CloseModalButtonLink()
                        )
                    );
                }
                else
                {
                    // Unshared edit form: the same fields without the info box or the shared-plan
                    // buttons.
                    this.MainContent.Add(
                        new SlimFormField("Execute for deployable:", ddlDeployable)
                        {
                            Visible = WUtil.Applications.HasMoreThan1Deployable(this.plan.Value.Application_Id)
                        },
                        new SlimFormField("Execute on server:", ddlServer)
                        {
                            HelpText = "This server will be the default server used to execution actions within this group; individual actions may override this setting."
                        },
                        new SlimFormField("Enabled:", chkActive),
                        new SlimFormField("Name:", txtActionGroupName),
                        new SlimFormField("Description:", txtActionGroupDescription),
                        new SlimFormField("Predicates:", ctlPredicateTree)
                        {
                            HelpText = "Predicates determine the circumstances in which an action group will execute, such as \"a variable must be set to a specific value.\" By default, all actions in an action group will execute if the group is marked active and its associated deployable is included in the release."
                        },
                        new ActionButtonContainer(
                            btnSave,
                            new CloseModalButtonLink()
                        )
                    );
                }   
            }
        }
        /// <summary>
        /// Runs as a delegate request outside the page lifecycle and requires the same secured task
        /// as the page.
        /// </summary>
        [SecuredTaskRequired(SecuredTask.Applications_Deployment_Plans_AddPlans)]
        private static void UnlinkPlanActionGroup(System.Web.HttpContext context)
        {
            int actionGroupId;
            // A missing or non-numeric planActionGroupId throws instead of unlinking.
            if (!int.TryParse(context.Request["planActionGroupId"], out actionGroupId))
                throw new InvalidOperationException("A plan action group ID must be specified to unlink.");

            var plan = StoredProcs.Plans_GetPlanActionGroup(actionGroupId).Execute();

            // First() throws if the stored procedure returns no group row.
            var planActionGroup = plan.PlanActionGroups_Extended.First();

            // The copy keeps the deployable, environment, application, name, description and
            // predicates. It clears the server and server variable, and is always created active
            // with no sequence.
            var createdPlan = StoredProcs.Plans_CreatePlanActionGroup(
                deployableId: planActionGroup.Deployable_Id,
                environmentId: planActionGroup.Environment_Id,
                applicationId: planActionGroup.Application_Id,
                actionGroupId: null,
                serverId: null,
                serverVariableName: null,
                planActionGroupActive: Data.Domains.YN.Yes,
                actionGroupName: planActionGroup.ActionGroup_Name,
                actionGroupDescription: planActionGroup.ActionGroup_Description,
                predicateConfiguration: planActionGroup.Predicate_Configuration,
                planActionGroupSequence: null,
                executionId: null
            );
            // It runs with ExecuteNonQuery, and afterwards its ActionGroup_Id and
            // PlanActionGroup_Id are read from this same object to link the copied actions and for
            // the resequence and redirect.
            createdPlan.ExecuteNonQuery();

            // Every action of the old group is recreated in the new action group with a null
            // actionId, copying its server, configuration, type, flags, retry count and target
            // server.
            foreach (var action in plan.PlanActions_Extended)
            {
                StoredProcs.Plans_CreateOrUpdateAction(
                    planActionGroupId: createdPlan.ActionGroup_Id,
                    actionId: null,
                    serverId: action.Server_Id,
                    serverVariableName: action.Server_Variable_Name,
                    actionDescription: action.Action_Description,
                    resumeNextOnFailureIndicator: action.ResumeNextOnFailure_Indicator,
                    actionConfiguration: action.Action_Configuration,
                    actionTypeName: action.ActionType_Name,
                    actionActiveIndicator: action.Active_Indicator,
                    retryCount: action.Retry_Count,
                    logFailureAsWarningIndicator: action.LogFailureAsWarning_Indicator,
                    targetServerId: action.Target_Server_Id,
                    targetServerVariable: action.Target_Server_Variable_Name,
                    extensionConfiguration_Id: action.ExtensionConfiguration_Id
                ).ExecuteNonQuery();
            }

            // The old group is deleted only after the new group and all of its actions have been
            // created.
            StoredProcs.Plans_DeletePlanActionGroup(planActionGroup.PlanActionGroup_Id).Execute();

            // The new group is moved to the old group's sequence position.
            StoredProcs.Plans_ResequenceActionGroup(createdPlan.PlanActionGroup_Id, planActionGroup.PlanActionGroup_Sequence).Execute();

            // Reopens this page on the new group; .Value throws if the create call left
            // PlanActionGroup_Id null.
            context.Response.Redirect(BuildUrl(createdPlan.PlanActionGroup_Id.Value));
        }
    }
}
