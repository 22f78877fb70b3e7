namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    using System;
    using System.Linq;
    using System.Web.UI.WebControls;
    using Privobex.BuildMaster.Data;
    using Privobex.BuildMaster.Extensibility.Recipes;
    using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

    /// <summary>
    /// Base class for user controls that are to be used as recipe editors.
    /// </summary>
    public abstract class RecipeEditorBase : ExtensionEditorBase<RecipeBase>
    {
        /// <summary>
        /// One steps container is kept per editor. Subclasses may return a different container by
        /// overriding GetWizardStepsControl.
        /// </summary>
        private RecipeWizardSteps wizardSteps = new RecipeWizardSteps();

        /// <summary>
        /// Occurs when the step changes.
        /// </summary>
        public event EventHandler<RecipeWizardStepChangeEventArgs> WizardStepChange;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecipeEditorBase"/> class.
        /// </summary>
        protected RecipeEditorBase()
        {
            // The handler is attached in the constructor so that the environment check runs for
            // every recipe editor before creation.
            this.ValidateBeforeCreate += this.RecipeEditorBase_ValidateBeforeCreate;
        }

        /// <summary>
        /// Gets the ID of the action group that is being executed in.
        /// </summary>
        public int? ActionGroupId { get; set; }
        /// <summary>
        /// Gets the ID of the current application that is being executed in.
        /// </summary>
        public int? ApplicationId { get; set; }
        /// <summary>
        /// Gets the ID of the current action that is being executed in.
        /// </summary>
        public int? ActionSequence { get; set; }
        /// <summary>
        /// Gets the ID of the current application group that is being executed in.
        /// </summary>
        public int? ApplicationGroupId {get; set;}
        /// <summary>
        /// Gets the build number of the current release that is being executed in.
        /// </summary>
        public int? BuildNumber{get; set;}
        /// <summary>
        /// Gets the release number of the current release that is being executed in.
        /// </summary>
        public string ReleaseNumber{get; set;}
        /// <summary>
        /// Gets the ID of the current environment that is being executed in.
        /// </summary>
        public int? EnvironmentId{get; set;}
        /// <summary>
        /// Gets the ID of the current change control that is being executed in.
        /// </summary>
        public int? ChangeControlId{get; set;}
        /// <summary>
        /// Gets the ID of the current configuration file that is being executed in.
        /// </summary>
        public int? ConfigurationFileId{get; set;}
        /// <summary>
        /// Gets the ID of the current database change script that is being executed in.
        /// </summary>
        public int? DatabaseChangeScriptId{get; set;}
        /// <summary>
        /// Gets the ID of the current database provider that is being executed in.
        /// </summary>
        public int? DatabaseProviderId{get; set;}
        /// <summary>
        /// Gets the ID of the current execution that is being executed in.
        /// </summary>
        public int? ExecutionId{get; set;}
        /// <summary>
        /// Gets the ID of the current issue tracking provider that is being executed in.
        /// </summary>
        public int? IssueTrackingProviderId{get; set;}
        /// <summary>
        /// Gets the ID of the current SCM provider that is being executed in.
        /// </summary>
        public int? ScmProviderId{get; set;}
        /// <summary>
        /// Gets the ID of the current server that is being executed in.
        /// </summary>
        public int? ServerId{get; set;}
        /// <summary>
        /// Gets the step IDs associated with the current workflow that is being executed in.
        /// </summary>
        public int[] WorkflowSteps{get; set;}
        /// <summary>
        /// Gets the current workflow.
        /// </summary>
        public int? WorkflowId{get; set;}
        /// <summary>
        /// Gets the current workflow step sequence.
        /// </summary>
        public int? WorkflowStepSequence{get; set;}

        /// <summary>
        /// When applicable, determines the text to appear in the New Application Name field.
        /// Wizard steps will fill this property prior to initialization.
        /// </summary>
        public virtual string DefaultNewApplicationName
        {
            get { return null; }
        }

        /// <summary>
        /// Determines if the recipe should present itself in wizard steps style or if it should show all of the information for
        /// execution on one page.
        /// </summary>
        public virtual bool DisplayAsWizard
        {
            get { return false; }
        }

        /// <summary>
        /// Provides a container to hold the wizard steps.
        /// </summary>
        public virtual RecipeWizardSteps GetWizardStepsControl()
        {
            return this.wizardSteps;
        }

        /// <summary>
        /// When wizard steps are enabled, determines the current step the is visible.
        /// </summary>
        public RecipeWizardStep CurrentWizardStep
        {
            get {
                if (!this.DisplayAsWizard)
                    return null;

                // The index comes from ViewState, so it survives postbacks. It is only in range if
                // the step order has the same length on each request.
                return this.WizardStepOrder[this.CurrentWizardStepIndex];
            }
        }

        /// <summary>
        /// Determines if the previous steps need to be visible after going to the next step. Note: The previous steps are always available
        /// to update but visually will have a link that will set them as the CurrentStep once clicked.
        /// </summary>
        public virtual bool HidePreviousWizardSteps
        {
            get { return true; }
        }

        /// <summary>
        /// Property that can be overwritten to override the text displayed on the button that executes the recipe.
        /// </summary>
        public virtual string ExecuteRecipeButtonText
        {
            get { return "Execute Recipe"; }
        }

        private RecipeWizardStep[] WizardStepOrder
        {
            get 
            {
                return this.GetWizardStepsControl().WizardStepOrder;
            }
        }

        private int CurrentWizardStepIndex 
        {
            get
            {
                // Before the first step change nothing is stored, so the first step at index 0 is
                // current.
                return (int)(this.ViewState["CurrentWizardStep"] ?? 0);
            }
            set 
            {
                this.ViewState["CurrentWizardStep"] = value;
            }
        }

        /// <summary>
        /// Moves to the next wizard step
        /// </summary>
        public void GoToNextWizardStep()
        {
            if (!this.DisplayAsWizard)
                throw new InvalidOperationException("DisplayAsWizard must be set to true in order to utilize the Recipe Wizard Steps.");

            //Recipes cannot go back since data is only serialized to the parent page once the step is complete - so clicking previous steps
            //will always need to use the latest serialized data
            int oldIndex = this.CurrentWizardStepIndex;
            // The index is capped at the last step, so calling this on the final step keeps the
            // index the same. For example, with 3 steps, index 2 stays 2.
            int newIndex = Math.Min(oldIndex + 1, this.WizardStepOrder.Length - 1);

            this.CurrentWizardStepIndex = newIndex;

            var handler = this.WizardStepChange;
            // The event still fires when the index did not change, with the same step as both
            // current and next.
            if (handler != null)
                handler(this, new RecipeWizardStepChangeEventArgs(this.WizardStepOrder[oldIndex], this.WizardStepOrder[newIndex]));
        }

        /// <summary>
        /// Prevents a recipe from being bound to the form.
        /// </summary>
        /// <param name="extension">The recipe.</param>
        public sealed override void BindToForm(RecipeBase extension)
        {
            // BindToForm is sealed so that no recipe editor can bring binding back.
            throw new NotSupportedException("Since recipes do not utilize persistent properties, they should not be bound to the form.");
        }

        internal override void SetEditContext(ExtensionEditorContext context)
        {
            // A direct cast is used, so any context that is not a RecipeEditorContext throws
            // InvalidCastException.
            var recipeContext = (RecipeEditorContext)context;

            this.ActionGroupId = recipeContext.ActionGroupId;
            this.ApplicationId = recipeContext.ApplicationId;
            this.ActionSequence = recipeContext.ActionSequence;
            this.ApplicationGroupId = recipeContext.ApplicationGroupId;
            this.BuildNumber = recipeContext.BuildNumber;
            this.ReleaseNumber = recipeContext.ReleaseNumber;
            this.EnvironmentId = recipeContext.EnvironmentId;
            this.ChangeControlId = recipeContext.ChangeControlId;
            this.ConfigurationFileId = recipeContext.ConfigurationFileId;
            this.DatabaseChangeScriptId = recipeContext.DatabaseChangeScriptId;
            this.DatabaseProviderId = recipeContext.DatabaseProviderId;
            this.ExecutionId = recipeContext.ExecutionId;
            this.IssueTrackingProviderId = recipeContext.IssueTrackingProviderId;
            this.ScmProviderId = recipeContext.ScmProviderId;
            this.ServerId = recipeContext.ServerId;
            this.WorkflowSteps = recipeContext.WorkflowSteps;
            this.WorkflowId = recipeContext.WorkflowId;
            this.WorkflowStepSequence = recipeContext.WorkflowStepSequence;
        }

        private void RecipeEditorBase_ValidateBeforeCreate(object sender, ValidationEventArgs<RecipeBase> e)
        {
            var wc = BuildMaster.Util.Reflection.GetCustomAttribute<WorkflowCreatingRequirementsAttribute>(e.ExtensionType);
            if (wc != null)
            {
                // Every row returned counts toward the minimum. Whether the rows are only active
                // environments depends on the stored procedure.
                var environments = StoredProcs.Environments_GetEnvironments(null).ExecuteDataTable();
                // For example, a MinimumEnvironmentCount of 3 with 2 rows gives a validation
                // error.
                if (environments.Rows.Count < wc.MinimumEnvironmentCount)
                {
                    e.ValidLevel = ValidationLevel.Error;
                    e.Message = "There must be at least " + wc.MinimumEnvironmentCount + " active environments configured prior to executing this recipe.";
                }
            }
        }
    }
}
