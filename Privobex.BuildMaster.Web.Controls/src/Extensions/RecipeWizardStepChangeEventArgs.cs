using System;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Represents the steps in and recipe the the currentStep and the next step being represented.
    /// </summary>
    public sealed class RecipeWizardStepChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Instantiates a new RecipeWizardStepChangeEventArgs by passing in the current step and the step that the control is going to.
        /// </summary>
        public RecipeWizardStepChangeEventArgs(RecipeWizardStep currentStep, RecipeWizardStep nextStep)
        {
            // Either step may be the same instance when GoToNextWizardStep is called on the last
            // step.
            this.CurrentStep = currentStep;
            this.NextStep = nextStep;
        }

        public RecipeWizardStep CurrentStep { get; private set; }
        public RecipeWizardStep NextStep { get; private set; }

    }
}
