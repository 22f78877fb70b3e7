/*
 * Builds and runs the web form that creates and executes a recipe. Initialize copies the
 * wizard-step values into a RecipeEditorContext and reads the recipe type's name and description.
 * CreateChildControls checks which recipe interfaces that type implements, adds matching form
 * field groups to the wizard step containers, and chains closures into actionsToExecute that
 * either create records or copy form values into the recipe. SaveExtension runs that chain,
 * executes the recipe and invalidates caches. In wizard mode, a PreRender handler then sets the
 * buttons, the step heading, the timeline and which steps are visible for the current step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using static Privobex.PrivobexLib;
using Privobex.Serialization;
using Privobex.Web.Controls;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Provides a standard editor for creating new extension instances.
    /// </summary>
    internal sealed class RecipeEditorHost : ExtensionEditorHostBase<RecipeBase>
    {
        private RecipeEditorContext editorContext;
        /// <summary>
        /// Multicast delegate filled in CreateChildControls and run by SaveExtension before the
        /// recipe executes. The selected application, release and build handler is placed first;
        /// the others run in the order they are added: source control provider, new application,
        /// new workflow. The workflow handler reads ApplicationId from the recipe, so any handler
        /// that sets it must run before that one.
        /// </summary>
        private Action<RecipeBase> actionsToExecute;

        protected override string FriendlyExtensionComponentName
        {
            // Label used by the base editor host for this kind of extension.
            get { return "Recipe"; }
        }

        /// <summary>
        /// Initializes the specified extension type and wizard step information.
        /// </summary>
        /// <param name="recipeType">The type of the recipe to initialize.</param>
        /// <param name="recipePropertyInfo">The wizard step information.</param>
        public void Initialize(Type recipeType, RecipePropertyInfo recipePropertyInfo)
        {
            // Copies every value from recipePropertyInfo into a new context. CreateEditorContext
            // returns this same object, so Initialize must run before the base class asks for a
            // context.
            this.editorContext = new RecipeEditorContext
            {
                ActionGroupId = recipePropertyInfo.ActionGroupId,
                ApplicationId = recipePropertyInfo.ApplicationId,
                ActionSequence = recipePropertyInfo.ActionSequence,
                ApplicationGroupId = recipePropertyInfo.ApplicationGroupId,
                BuildNumber = recipePropertyInfo.BuildNumber,
                ReleaseNumber = recipePropertyInfo.ReleaseNumber,
                EnvironmentId = recipePropertyInfo.EnvironmentId,
                ChangeControlId = recipePropertyInfo.ChangeControlId,
                ConfigurationFileId = recipePropertyInfo.ConfigurationFileId,
                DatabaseChangeScriptId = recipePropertyInfo.DatabaseChangeScriptId,
                DatabaseProviderId = recipePropertyInfo.DatabaseProviderId,
                ExecutionId = recipePropertyInfo.ExecutionId,
                IssueTrackingProviderId = recipePropertyInfo.IssueTrackingProviderId,
                ScmProviderId = recipePropertyInfo.ScmProviderId,
                ServerId = recipePropertyInfo.ServerId,
                WorkflowSteps = recipePropertyInfo.WorkflowSteps,
                WorkflowId = recipePropertyInfo.WorkflowId,
                WorkflowStepSequence = recipePropertyInfo.WorkflowStepSequence
            };

            // Sets ExtensionType, which both attribute lookups below depend on, so the order of
            // these calls matters.
            base.InitializeNew(recipeType);

            // Reads RecipePropertiesAttribute once per property; a recipe type without that
            // attribute would fail here.
            this.RecipeName = Util.Reflection.GetCustomAttribute<RecipePropertiesAttribute>(this.ExtensionType).Name;
            this.RecipeDescription = Util.Reflection.GetCustomAttribute<RecipePropertiesAttribute>(this.ExtensionType).Description;

        }
        public string RecipeName { get; private set; }

        public string RecipeDescription { get; private set; }

        #region Support Methods

        /// <summary>
        /// True when ExtensionType is T or derives from or implements it.
        /// </summary>
        private bool Is<T>()
        {
            return typeof(T).IsAssignableFrom(this.ExtensionType);
        }
        /// <summary>
        /// True when ExtensionType matches either type argument.
        /// </summary>
        private bool Is<T,T2>()
        {
            return this.Is<T>() || this.Is<T2>();
        }
        /// <summary>
        /// True when ExtensionType matches any of the three type arguments.
        /// </summary>
        private bool Is<T,T2,T3>()
        {
            return this.Is<T>() || this.Is<T2>() || this.Is<T3>();
        }

        /// <summary>
        /// Flag test on the attribute's RecipeScope. For example, a recipe scoped to two flags
        /// passes a check for either one alone. Returns false when the type has no
        /// RecipePropertiesAttribute.
        /// </summary>
        private bool IsScopedAs(RecipeScopes scope)
        {
            var attr = Util.Reflection.GetCustomAttribute<RecipePropertiesAttribute>(this.ExtensionType);
            return attr != null && (attr.RecipeScope & scope) != 0;
        }

        /// <summary>
        /// Builds the whole control tree. Each interface section adds its fields to a wizard step
        /// container and may add a save action. The sections must stay in this order, because the
        /// workflow step list reads state filled in by the application and workflow pickers during
        /// Init.
        /// </summary>
        protected override void CreateChildControls()
        {
            #region local variables

            bool displayAsWizard;
            RecipeEditorBase customEditor;
            RecipeWizardSteps wizardSteps;

            LiteralControl backButton;
            Button nextButton;

            LiteralControl wizardStepHeading;
            Timeline2 wizardStepTimeline;

            #endregion

            #region initialize base componets

            // customEditor is null when the editor is not a RecipeEditorBase; displayAsWizard is
            // then false.
            customEditor = this.ExtensionEditor as RecipeEditorBase;
            displayAsWizard = customEditor != null ? customEditor.DisplayAsWizard : false;
            // A default set of step containers is used outside wizard mode, so every section below
            // still has a container to add its controls to.
            wizardSteps = new RecipeWizardSteps();
            if (displayAsWizard)
                wizardSteps = customEditor.GetWizardStepsControl();

            #endregion

            #region implement IScmCreatingRecipe

            // Recipes that create a source control provider get a save action that resolves the
            // provider by name, creating it if needed.
            if (typeof(IScmCreatingRecipe).IsAssignableFrom(this.ExtensionType))
            {
                this.actionsToExecute += recipe =>
                {
                    var scmRecipe = (IScmCreatingRecipe)recipe;

                    var scmProviderId = 0;
                    // Compares provider names case-insensitively. If several rows match, the last
                    // one wins.
                    foreach (DataRow dr in StoredProcs.Providers_GetProviders(Domains.ProviderTypes.SourceControl).ExecuteDataTable().Rows)
                    {
                        if (string.Equals(scmRecipe.SourceControlProviderName, dr["Provider_Name"].ToString(), StringComparison.OrdinalIgnoreCase))
                            scmProviderId = (int)dr["Provider_Id"];
                    }

                    // No matching provider exists, so a new one is stored with the recipe's
                    // provider instance serialized to XML. The new id is then read from the stored
                    // procedure's output parameter.
                    if (scmProviderId <= 0)
                    {
                        var p = scmRecipe.InstantiateSourceControlProvider();

                        var cspcop = StoredProcs.Providers_CreateOrUpdateProvider(null, Domains.ProviderTypes.SourceControl, null, scmRecipe.SourceControlProviderName, p.ToString(), Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(p), "Y");
                        cspcop.ExecuteNonQuery();
                        scmProviderId = cspcop.Provider_Id.Value;
                    }

                    scmRecipe.ScmProviderId = scmProviderId;
                };
            }

            #endregion

            #region implement IApplicationCreatingRecipe

            if (typeof(IApplicationCreatingRecipe).IsAssignableFrom(this.ExtensionType))
            {
                // application name
                var txtApplicationName = new ValidatingTextBox { Width = 300, Text = PrivobexLib.Util.CoalesceStr(customEditor.DefaultNewApplicationName, Util.Reflection.GetCustomAttribute<RecipePropertiesAttribute>(this.ExtensionType).Name), Required = true };
                // Valid only when no existing application has this name. Single quotes are doubled
                // for the DataTable filter syntax, so "Bob's" becomes the filter
                // Application_Name='Bob''s'.
                txtApplicationName.ServerValidate += (_s, _e) => _e.IsValid = StoredProcs.Applications_GetApplications(null, null).ExecuteDataTable().Select(String.Format("{0}='{1}'", "Application_Name", _e.Value.Replace("'", "''"))).Length == 0;

                // application group
                var ddlApplicationGroup = new ApplicationGroupPicker();

                // release number
                var txtReleaseNumber = new ValidatingTextBox[3];
                // Creates three release number boxes; only the first one is required.
                for (int j = 0; j < 3; j++)
                    txtReleaseNumber[j] = new ValidatingTextBox { Required = false, Width = 300 };
                txtReleaseNumber[0].Required = true;

                var ctlReleaseScheme = new ReleaseNumberSchemePicker();

                // build scheme
                var ctlBuildScheme = new BuildNumberSchemePicker();


                wizardSteps.SpecifyApplicationProperties.Controls.Add(
                    new FormFieldGroup(
                        "Application Properties",
                        "An Application will be created when this recipe is run; the name and group will be used to identify and organize the application relative to other applications.",
                        false,
                        new StandardFormField(
                            "Application Name:",
                            txtApplicationName
                        ),
                        new StandardFormField(
                            "Application Group:",
                            ddlApplicationGroup
                        )
                    )
               );

                // Extended recipes also ask for a release number scheme and a build number scheme.
                if (typeof(IExtendedApplicationCreatingRecipe).IsAssignableFrom(this.ExtensionType))
                {
                    wizardSteps.SpecifyApplicationProperties.Controls.Add(
                        new FormFieldGroup(
                            "Release Number Scheme",
                            @"The release number scheme will be used to determine default sorting rules when a release is created.",
                            false,
                            new StandardFormField("", ctlReleaseScheme)
                        )
                    );
                    wizardSteps.SpecifyApplicationProperties.Controls.Add(
                        new FormFieldGroup(
                            "Build Number Scheme",
                            "The system will automatically assign a Build Number whenever a new build is created.<br /><br />Note that this scheme may <b>not</b> be changed after a Release has been created.",
                            true,
                            new StandardFormField("", ctlBuildScheme)
                        )
                    );
                }

                // Creates the application at save time. Non-extended recipes get the MajorMinor
                // release scheme and the Sequential build scheme. The name, new id and group are
                // then written into the recipe.
                this.actionsToExecute += recipe =>
                {
                    // create application
                    var newApplicationId = DB.Applications_CreateApplication(
                        txtApplicationName.Text,
                        this.Is<IExtendedApplicationCreatingRecipe>() ? ctlReleaseScheme.SelectedReleaseNumberScheme : Domains.ReleaseNumberSchemes.MajorMinor,
                        this.Is<IExtendedApplicationCreatingRecipe>() ? ctlBuildScheme.SelectedBuildNumberScheme : Domains.BuildNumberSchemes.Sequential,
                        ddlApplicationGroup.GetOrCreateApplicationGroup()
                    );

                    // enter values into recipe
                    ((IApplicationCreatingRecipe)recipe).ApplicationName = txtApplicationName.Text;
                    ((IApplicationCreatingRecipe)recipe).ApplicationId = newApplicationId.Value;
                    ((IApplicationCreatingRecipe)recipe).ApplicationGroup = ddlApplicationGroup.Text;

                    // Only extended recipes receive the selected schemes.
                    if (recipe is IExtendedApplicationCreatingRecipe)
                    {
                        ((IExtendedApplicationCreatingRecipe)recipe).ReleaseNumberScheme = ctlReleaseScheme.SelectedReleaseNumberScheme;
                        ((IExtendedApplicationCreatingRecipe)recipe).BuildNumberScheme = ctlBuildScheme.SelectedBuildNumberScheme;
                    }
                };

            }

            #endregion

            #region implement IWorkflowCreatingRecipe

            // Recipes that create a workflow get an environment ordering field and a save action
            // that stores the workflow and one step per chosen environment.
            if (typeof(IWorkflowCreatingRecipe).IsAssignableFrom(this.ExtensionType))
            {
                // An optional attribute that limits how many environments may be chosen.
                var envReq = Util.Reflection.GetCustomAttribute<WorkflowCreatingRequirementsAttribute>(this.ExtensionType);
                var envs = StoredProcs.Environments_GetEnvironments(null).ExecuteDataTable().Rows;
                var txtWorkflow = new ValidatingTextBox { Width = 300, Required = true };

                {
                    // The default ordering is every environment id in query order, for example
                    // "1,2,3". The script preselects environments in that order.
                    var envNums = new string[envs.Count];
                    for (int i = 0; i < envs.Count; i++)
                        envNums[i] = envs[i]["Environment_Id"].ToString();
                    txtWorkflow.Text = String.Join(",", envNums);
                }

                var divWorkflow = new HtmlGenericControl("div") { ID = "divWorkflow" };

                // Builds JavaScript object literals for the script below. envJSON starts as null
                // so that the first entry gets no leading comma, for example
                // {id:1,nm:'Dev'},{id:2,nm:'Test'}. With no environments it stays null and the
                // script gets an empty array.
                var envJSON = default(string);
                foreach (DataRow env in envs)
                    envJSON += (envJSON != null ? "," : "") + "{id:" + env["Environment_Id"] + ",nm:'" + JavaScript.JsonEncode(env["Environment_Name"].ToString(),true) + "'}";

                var requirementsText = string.Empty;
                // With no attribute, a default instance is used and no requirement text is shown.
                // When the minimum equals the maximum, an exact-count message is shown. Otherwise
                // a line appears only for a minimum above zero and for a maximum below
                // Int32.MaxValue.
                if (envReq == null)
                    envReq = new WorkflowCreatingRequirementsAttribute();
                else if (envReq.MinimumEnvironmentCount == envReq.MaximumEnvironmentCount)
                    requirementsText = "You must select exactly " + envReq.MinimumEnvironmentCount + " environments to participate in this workflow.";
                else
                    requirementsText =
                        (envReq.MinimumEnvironmentCount <= 0 ? "" : ("<p>At least " + envReq.MinimumEnvironmentCount + " environments are required."))
                        + (envReq.MaximumEnvironmentCount >= Int32.MaxValue ? "" : ("<p>At most " + envReq.MaximumEnvironmentCount + " environments may be selected."));

                // The script hides the text box and builds one dropdown per environment, up to
                // MaximumEnvironmentCount. Only the first dropdown starts enabled. Choosing a
                // value enables the next dropdown. Choosing a duplicate or "(none)" clears and
                // disables the later ones. After each change, the chosen ids are written back into
                // the hidden text box. Finally the text box's starting value is replayed into the
                // dropdowns in order.
                var ffgWorkflow =
                    new FormFieldGroup(
                        "Promotion Workflow",
                        @"<p>Select the order in which this application is deployed through different environments.</p>" + requirementsText,
                        false,
                        new StandardFormField(
                            "Environment Sequence:",
                            txtWorkflow,
                            divWorkflow,
                            new RenderJQueryDocReadyDelegator(w => w.Write(@"
                                    $('#" + txtWorkflow.ClientID + @"').hide();
                                    var envs = [" + envJSON + @"];

                                    $.each(envs, function (idx, env) {
                                        if (idx >= " + envReq.MaximumEnvironmentCount + @") return;
                                        $('#" + divWorkflow.ClientID + @"').append(
                                            $('<div style=\'margin:10px\'></div>')
                                                .append('<label>Select Environment #' + (idx + 1) + ':</label><br />')
                                                .append(
                                                    $('<select><option value=\'\'>(none)</option></select>')
                                                        .attr('_envnum', idx)
                                                        .attr('disabled', 'disabled')
                                                    )
                                            );
                                    });

                                    $('#" + divWorkflow.ClientID + @" select').each(function () {
                                        var $select = $(this);
                                        $.each(envs, function (idx, env) {
                                            $select.append($('<option></option>').attr('value', env.id).text(env.nm));
                                        });
                                    });

                                    $('#" + divWorkflow.ClientID + @" select').change(function () {
                                        var envnum = parseInt($(this).attr('_envnum'));
                                        var reset = $(this).val() == '';
                                        var $select = $(this);

                                        // already selected?
                                        if (!reset) $('#" + divWorkflow.ClientID + @" select').each(function (idx, el) {
                                            if (idx != envnum && $select.val() == $(el).val()) {
                                                $select.val(''); reset = true;
                                            }
                                        });

                                        $('#" + divWorkflow.ClientID + @" select').each(function (idx, el) {
                                            if (reset) {
                                                if ((envnum) >= idx) $(el).removeAttr('disabled');
                                                else { $(el).val(''); $(el).attr('disabled', 'disabled'); }
                                            } else {
                                                if ((envnum + 1) >= idx) $(el).removeAttr('disabled');
                                                else $(el).attr('disabled', 'disabled');
                                            }
                                        });

                                        var list = new Array();
                                        $('#" + divWorkflow.ClientID + @" select').each(function (idx, el) {
                                            if ($(el).val()) list.push($(el).val());
                                        });
                                        $('#" + txtWorkflow.ClientID + @"').val(list);

                                    });

                                    $('#" + divWorkflow.ClientID + @" select[_envnum=0]').removeAttr('disabled');
                                    
                                    var steps = $('#" + txtWorkflow.ClientID + @"').val().split(',');
                                    $('#" + divWorkflow.ClientID + @" select').each(function (idx, el) {
                                        if (idx < steps.length)  $(el).val(steps[idx]).change(); 
                                    });


                                "))
                        )
                    );

                // Without script, the page lists each environment's name and id, so the user can
                // type the comma-separated order into the text box by hand.
                ffgWorkflow.Controls.Add(
                    new LiteralControl { Text = @"<noscript><br /><br />Environment ID key:<br />" },
                    new RenderDelegator(w =>
                        {
                            foreach (DataRow env in envs)
                                w.Write("{0} = {1}<br />", HttpUtility.HtmlEncode(env["Environment_Name"].ToString()), env["Environment_Id"]);
                        }),
                    new LiteralControl { Text = @"<br />Using the above IDs, enter a comma-separated string that represents the order of environments</noscript>" }
                );

                // Places the ordering field on the workflow order wizard step.
                wizardSteps.SpecifyWorkflowOrder.Controls.Add(ffgWorkflow);


                // Runs after any earlier action that set ApplicationId, because the workflow is
                // created under recipeWorkflow.ApplicationId. A null WorkflowName falls back to
                // "Standard".
                this.actionsToExecute += recipe =>
                {
                    var recipeWorkflow = (IWorkflowCreatingRecipe)recipe;

                    // create workflow
                    var cwp = StoredProcs.Workflows_CreateOrUpdateWorkflow(
                        null,
                        recipeWorkflow.ApplicationId,
                        recipeWorkflow.WorkflowName ?? "Standard",
                        Domains.YN.Yes,
                        Domains.YN.Yes,
                        Domains.YN.Yes,
                        Domains.YN.No,
                        Domains.YN.Yes,
                        null,
                        null,
                        null
                    );
                    // The new workflow's id is returned by Execute and stored on the recipe before
                    // the steps are created.
                    var newWorkflowId = cwp.Execute();

                    recipeWorkflow.WorkflowId = newWorkflowId.Value;

                    // Entries that are not numbers are skipped. For example, "3,x,5" becomes steps
                    // [3, 5], and an empty text gives no steps.
                    var steps = new List<string>(txtWorkflow.Text.Split(new[] { ',' }));
                    var envNums = new List<int>();
                    foreach (string step in steps)
                    {
                        int envNum;
                        if (int.TryParse(step, out envNum))
                            envNums.Add(envNum);
                    }

                    recipeWorkflow.WorkflowSteps = envNums.ToArray();

                    // Creates one workflow step per environment id, in the chosen order.
                    for (int i = 0; i < recipeWorkflow.WorkflowSteps.Length; i++)
                        StoredProcs.Workflows_CreateOrUpdateWorkflowStep(recipeWorkflow.WorkflowId, recipeWorkflow.WorkflowSteps[i], null, Domains.YN.No, null).Execute();
                };
            }

            #endregion

            #region implement IApplicationRecipe, IReleaseRecipe, IBuildRecipe

            // Stays null unless the application picker's Init handler below sets it. The workflow
            // dropdown reads it later.
            var applicationId = default(int?);
            // Only for recipes that act on an existing application, release or build. Recipes that
            // create an application are excluded because they have no application to pick yet.
            if (this.Is<IApplicationRecipe,IReleaseRecipe,IBuildRecipe>() && !this.Is<IApplicationCreatingRecipe>())
            {
                var ctlApplicationPicker = new ApplicationPicker { SelectedApplicationId = editorContext.ApplicationId, AutoPostBack = true, ID = "ctlApplicationPicker" };
                // This reads the posted form value directly instead of SelectedApplicationId,
                // because postback data is not yet loaded into controls during Init. The
                // ddlWorkflow Init handler reads applicationId, so this handler must run first,
                // which depends on the picker sitting earlier in the control tree. On a first
                // request the form has no entry, so the context's application, which the picker
                // shows, is used.
                ctlApplicationPicker.Init += (s, e) => applicationId = Int.ParseN(this.Context.Request.Form[ctlApplicationPicker.UniqueID]) ?? editorContext.ApplicationId;
                

                // Defaults come from the context; a null release number becomes an empty box.
                var txtReleaseNumber = new ValidatingTextBox { Required = true, Text = editorContext.ReleaseNumber ?? "" };
                // Valid only when this release exists under the picked application.
                txtReleaseNumber.ServerValidate += (s, e) => e.IsValid = StoredProcs.Releases_GetRelease(ctlApplicationPicker.SelectedApplicationId, txtReleaseNumber.Text).ExecuteDataRow() != null;
                var txtBuildNumber = new ValidatingTextBox { Required = true, Text = editorContext.BuildNumber.ToString(), Type = ValidationDataType.Integer };
                // Valid only when this build exists for the picked application and the entered
                // release.
                txtBuildNumber.ServerValidate += (s, e) => e.IsValid = StoredProcs.Builds_GetBuild(ctlApplicationPicker.SelectedApplicationId, txtReleaseNumber.Text, txtBuildNumber.Text).ExecuteDataRow() != null;

                string operatingOnText;
                // A build recipe is labelled Build even if it is also a release recipe; Release
                // comes next, then Application.
                if (this.Is<IBuildRecipe>())
                    operatingOnText = "Build";
                else if (this.Is<IReleaseRecipe>())
                    operatingOnText = "Release";
                else
                    operatingOnText = "Application";


                // The release and build fields are built for every recipe here but shown only to
                // release or build recipes.
                wizardSteps.SelectApplicationReleaseBuild.Controls.Add(
                    new FormFieldGroup(
                        "Select " + operatingOnText,
                        "This recipe operates on a specific " + operatingOnText.ToLower() + ".",
                        false,
                        new StandardFormField(
                            "Application:",
                            ctlApplicationPicker,
                            new StyledRequiredFieldValidator { ID = "vreq_ctlApplicationPicker" }
                        ),
                        new StandardFormField(
                            "Release Number:",
                            txtReleaseNumber
                        ) { Visible = this.Is<IReleaseRecipe>() },
                        new StandardFormField(
                            "Build Number:",
                            txtBuildNumber
                        ) { Visible = this.Is<IBuildRecipe>() }
                    )
                );

                // Prepended to the delegate chain, so the picked application, release and build
                // are in the recipe before the creation handlers run. The build number is parsed
                // with int.Parse, relying on the box's integer validation.
                this.actionsToExecute = (Action<RecipeBase>)(recipe =>
                {
                    ((IApplicationRecipe)recipe).ApplicationId = ctlApplicationPicker.SelectedApplicationId.Value;
                    if (this.Is<IReleaseRecipe>())
                        ((IReleaseRecipe)recipe).ReleaseNumber = txtReleaseNumber.Text;
                    if (this.Is<IBuildRecipe>())
                        ((IBuildRecipe)recipe).BuildNumber = int.Parse(txtBuildNumber.Text);
                }) + this.actionsToExecute;
            }
            #endregion

            #region implement IWorkflowRecipe, IWorkflowStepRecipe

            // Stays null until the workflow dropdown's Init handler sets it. The step dropdown
            // reads it.
            var workflowId = default(int?);
            // Only for recipes that act on an existing workflow or step and do not create their
            // own workflow.
            if (this.Is<IWorkflowRecipe,IWorkflowStepRecipe>() && !this.Is<IWorkflowCreatingRecipe>())
            {
                // workflow
                var ddlWorkflow = new DropDownList { AutoPostBack = true, ID = "ddlWorkflow" };
                // Starts with a blank item. Workflows are loaded only when applicationId is known,
                // so this depends on the application picker's Init having run first. The posted
                // workflow id is read from the raw form for the same reason, falling back to the
                // context's WorkflowId.
                ddlWorkflow.Init += (s, e) =>
                    {
                        ddlWorkflow.Items.Add(new ListItem(""));
                        if (applicationId == null)
                            return;
                        ddlWorkflow.Items.AddRange(
                            StoredProcs.Workflows_GetWorkflows(applicationId.Value, Domains.YN.No, null)
                            .Execute()
                            .Select(wf => new ListItem(wf.Workflow_Name, wf.Workflow_Id.ToString() ))
                            .ToArray()
                        );
                        workflowId = Int.ParseN(this.Context.Request.Form[ddlWorkflow.UniqueID]) ?? editorContext.WorkflowId;
                    };

                // step
                var ddlWorkflowStep = new DropDownList { AutoPostBack = true, ID = "ddlWorkflowStep" };
                // Depends on workflowId from ddlWorkflow's Init, which must run before this
                // handler. Without a workflow, the list holds only the blank item.
                ddlWorkflowStep.Init += (s, e) =>
                    {
                        ddlWorkflowStep.Items.Add(new ListItem(""));
                        if (workflowId == null)
                            return;
                        ddlWorkflowStep.Items.AddRange(
                            StoredProcs
                            .Workflows_GetWorkflow(workflowId.Value)
                            .Execute()
                            .WorkflowSteps_Extended
                            .Select(wf => new ListItem(wf.Environment_Name, wf.Step_Sequence.ToString()))
                            .ToArray()
                        );
                        // Preselects the context's step sequence; the step items use Step_Sequence
                        // as their values.
                        ddlWorkflowStep.SelectedValue = editorContext.WorkflowStepSequence.ToString();
                    };


                // The step field is built for every recipe here but shown only for step recipes;
                // the group title and text change to match.
                wizardSteps.SelectWorkflow.Controls.Add(
                    new FormFieldGroup(
                        this.Is<IWorkflowStepRecipe>() ? "Workflow Step" : "Workflow",
                        this.Is<IWorkflowStepRecipe>() ? "This recipe operates on a specific step in a workflow." : "This recipe operates on a specific workflow.",
                        false, new StandardFormField(
                            "Workflow:",
                            ddlWorkflow,
                            new StyledRequiredFieldValidator { ID = "vreq_ddlWorkflow" }
                        ), new StandardFormField(
                            "Workflow Step:",
                            ddlWorkflowStep,
                            new StyledRequiredFieldValidator { ID = "vreq_ddlWorkflowStep" }
                        ) { Visible = this.Is<IWorkflowStepRecipe>() }
                    )
                );

            }
            #endregion

            #region wizard specific components

            {
                // Goes back through browser history rather than posting back. It stays hidden
                // unless PreRender shows it in wizard mode.
                backButton = new LiteralControl { Text = "<input type=\"button\" class=\"buttonMinor\" value=\"Back\" onclick=\"javascript:history.go(-1);\" />", Visible = false };
                nextButton = new Button { Text = "Next", CssClass = "buttonMinor", Visible = false };
                // Moves to the next step only after all page validators pass. The button is only
                // made visible in wizard mode, where customEditor is not null.
                nextButton.Click += (s, e) =>
                {
                    if (this.Page.IsValid)
                        customEditor.GoToNextWizardStep();
                };


                // The timeline is hidden unless the editor is displayed as a wizard.
                wizardStepTimeline = CreateStepTimelineControl(displayAsWizard, wizardSteps);
                wizardStepHeading =
                    new LiteralControl();

                if (displayAsWizard)
                {
                    // Runs each request, after the current step may have changed. Back is hidden
                    // on the first step, Next on the last, and Save appears only on the last step.
                    this.PreRender += (s, e) =>
                    {
                        backButton.Visible = (customEditor.CurrentWizardStep != wizardSteps.WizardStepOrder.First());
                        nextButton.Visible = (customEditor.CurrentWizardStep != wizardSteps.WizardStepOrder.Last());
                        this.SaveButton.Visible = (wizardSteps.WizardStepOrder.Last() == customEditor.CurrentWizardStep);

                        // Converts the current step's zero-based index to a number shown to the
                        // user. For example, index 1 of three steps gives "Step 2 of 3".
                        wizardStepHeading.Text = string.Format(
                            "<h3>Step {0} of {1}</h3>",
                            Array.IndexOf(wizardSteps.WizardStepOrder, customEditor.CurrentWizardStep) + 1,
                            wizardSteps.WizardStepOrder.Length
                        );

                        SetFormFieldGroupVisibility(customEditor, wizardSteps);

                        // Timeline items before the current step are marked Success, and the
                        // current one Pending. Single needs step titles to be unique and the
                        // current step to be among them.
                        foreach (var item in wizardStepTimeline.Controls.OfType<TimelineItem2>().TakeWhile(item => item.Title != customEditor.CurrentWizardStep.Title))
                            item.Status = StatusType.Success;
                        wizardStepTimeline.Controls.OfType<TimelineItem2>().Single(item => item.Title == customEditor.CurrentWizardStep.Title).Status = StatusType.Pending;
                    };
                }

                // Uses a fixed label when there is no custom recipe editor.
                this.SaveButton.Text = customEditor == null ? "Execute Recipe" : customEditor.ExecuteRecipeButtonText;

                // Sets the page order: heading, timeline, every step container in wizard order,
                // the extension's own editor, then the buttons.
                this.Controls.Add(wizardStepHeading,
                wizardStepTimeline,
                new ClearingElement());
                foreach (var ws in wizardSteps.WizardStepOrder)
                    this.Controls.Add(ws);
                this.Controls.Add(
                    this.ExtensionEditor,
                    new ActionButtonContainer(backButton, nextButton, this.SaveButton)
                );
            }
            #endregion
        }

        /// <summary>
        /// Sequential wins if checked, then DateTimeBased; with neither checked, Unique is
        /// returned.
        /// </summary>
        private static string GetSelectedBuildNumberScheme(RadioButton chkBuildNumber_Seq, RadioButton chkBuildNumber_DateTime, RadioButton chkBuildNumber_Unique)
        {
            if (chkBuildNumber_Seq.Checked) return Domains.BuildNumberSchemes.Sequential;
            if (chkBuildNumber_DateTime.Checked) return Domains.BuildNumberSchemes.DateTimeBased;
            return Domains.BuildNumberSchemes.Unique;
        }

        /// <summary>
        /// Adds one timeline item per wizard step, in step order, each starting as NotApplicable
        /// until PreRender updates it.
        /// </summary>
        private static Timeline2 CreateStepTimelineControl(bool visible, RecipeWizardSteps wizardSteps)
        {
            var c = new Timeline2() { Visible = visible };

            foreach (var step in wizardSteps.WizardStepOrder)
                c.Controls.Add(new TimelineItem2 { Title = step.Title, Status = StatusType.NotApplicable });

            return c;
        }

        /// <summary>
        /// Sets which step containers are shown. With HidePreviousWizardSteps, only the current
        /// step is visible and each step's last visible group ends its group. Otherwise, steps up
        /// to and including the current one are visible and only the current step's last group is
        /// ended. For example, with steps A, B, C and B current (not hiding), A and B show and C is
        /// hidden.
        /// </summary>
        private static void SetFormFieldGroupVisibility(RecipeEditorBase customEditor, RecipeWizardSteps wizardSteps)
        {

            var foundStep = false;
            foreach (var wizardStep in wizardSteps.WizardStepOrder)
            {
                bool isCurrentStep = wizardStep == customEditor.CurrentWizardStep;
                // Only groups already visible count, so an ended group is never a hidden one.
                var lastFormField = wizardStep.Controls.Find<FormFieldGroup>().Where(ffg => ffg.Visible).LastOrDefault();
                if (lastFormField != null)
                {
                    if (customEditor.HidePreviousWizardSteps)
                        lastFormField.EndGroup = true;
                    else
                        lastFormField.EndGroup = isCurrentStep;
                }

                if (customEditor.HidePreviousWizardSteps && !isCurrentStep)
                    wizardStep.Visible = false;
                else if (!customEditor.HidePreviousWizardSteps && foundStep)
                    wizardStep.Visible = false;
                else
                    wizardStep.Visible = true;

                // Set after the visibility decision, so the current step stays visible and only
                // later steps are hidden.
                if (isCurrentStep)
                    foundStep = true;
            }
        }

        #endregion

        #region Event Handlers


        /// <summary>
        /// Runs the chained actions, if any section added one, so the recipe holds the form values
        /// and new record ids. Then it executes the recipe and clears the user and application
        /// caches that records it created may have made stale.
        /// </summary>
        protected override void SaveExtension()
        {
            if (this.actionsToExecute != null)
                this.actionsToExecute(this.Extension);

            this.Extension.Execute();
            Security.WebUserContext.InvalidateCache();
            ApplicationCache.Invalidate();
        }

        /// <summary>
        /// Returns the context built in Initialize, or null if Initialize was never called.
        /// </summary>
        protected override ExtensionEditorContext CreateEditorContext()
        {
            return this.editorContext;
        }


        /// <summary>
        /// Wraps the generic editor as a RecipeEditorBase, so the RecipeEditorBase cast in
        /// CreateChildControls also succeeds for recipe types that use this editor. Building the
        /// recipe is handed to the wrapped editor.
        /// </summary>
        private sealed class HiddenGenericRecipeEditor : RecipeEditorBase
        {
            private GenericExtensionEditor<RecipeBase> emptyEditor;
            public HiddenGenericRecipeEditor(Type recipeType)
            {
                this.emptyEditor = new GenericExtensionEditor<RecipeBase>(recipeType);
            }
            public override RecipeBase CreateFromForm()
            {
                return this.emptyEditor.CreateFromForm();
            }
        }

        /// <summary>
        /// Recipe types without a custom editor get the hidden wrapper instead of a plain generic
        /// editor.
        /// </summary>
        protected override ExtensionEditorBase<RecipeBase> CreateGenericExtensionEditor(Type extensionType)
        {
            return new HiddenGenericRecipeEditor(extensionType);
        }
        
        #endregion

    }
}
