/*
 * Defines eight wizard steps as read-only fields and exposes them in a fixed order. A subclass
 * changes that order by overriding WizardStepOrder.
 */
using System;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public class RecipeWizardSteps
    {
        /// <summary>
        /// These are instance fields, so each RecipeWizardSteps creates its own step objects.
        /// </summary>
        public readonly RecipeWizardStep SpecifyApplicationProperties = new RecipeWizardStep("Properties");
        /// <summary>
        /// Shares the label "Workflow" with SelectWorkflow, so a step can't be identified by its
        /// label alone.
        /// </summary>
        public readonly RecipeWizardStep SpecifyWorkflowOrder = new RecipeWizardStep("Workflow");
        public readonly RecipeWizardStep SelectApplicationGroup = new RecipeWizardStep("Group");
        public readonly RecipeWizardStep SelectApplicationReleaseBuild = new RecipeWizardStep("Select");
        public readonly RecipeWizardStep SelectWorkflow = new RecipeWizardStep("Workflow");
        public readonly RecipeWizardStep SelectEnvironment = new RecipeWizardStep("Environment");
        public readonly RecipeWizardStep SelectServer = new RecipeWizardStep("Server");
        public readonly RecipeWizardStep SelectPlanActionGroup = new RecipeWizardStep("Action/Group");

        public RecipeWizardStep[] BuiltInWizardStepOrder
        {
            get
            {
                // A new array is built on each read, so a caller may change it without affecting
                // later reads; the elements are still this instance's step objects.
                return new RecipeWizardStep[]
                {
                    this.SpecifyApplicationProperties,
                    this.SpecifyWorkflowOrder,
                    this.SelectApplicationGroup,
                    this.SelectApplicationReleaseBuild,
                    this.SelectWorkflow,
                    this.SelectEnvironment,
                    this.SelectServer,
                    this.SelectPlanActionGroup
                };
            }
        }

        /// <summary>
        /// Returns the built-in eight steps unless overridden.
        /// </summary>
        public virtual RecipeWizardStep[] WizardStepOrder
        {
            get { return this.BuiltInWizardStepOrder; }
        }
    }
}
