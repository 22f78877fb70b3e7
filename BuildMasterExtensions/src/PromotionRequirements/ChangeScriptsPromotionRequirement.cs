/*
 * Keeps a retired promotion requirement loadable but makes it block promotion. Its status is
 * always Waiting with a message saying it is no longer valid, and Browsable(false) keeps it out of
 * the list of choices.
 */
using System;
using Privobex.BuildMaster.Web;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.PromotionRequirements;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements
{
    [DisplayName("Change Scripts Run")]
    [Description("Verifies that all required change scripts have been run successfully.")]
    [Browsable(false)]
    [Obsolete("This promotion requirement doesn't verify unless scripts are executed through BuildMaster, making it rather useless.")]
    public sealed class ChangeScriptsPromotionRequirement : PromotionRequirement
    {
        public override Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context)
        {
            return Task.FromResult(new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription("The Change Scripts Run promotion requirement is no longer valid.")));
        }
        /// <summary>
        /// States the condition the requirement's name refers to, even though GetStatusAsync never
        /// reports that condition as met.
        /// </summary>
        public override RichDescription GetDescription()
        {
            return new RichDescription("All change scripts have been executed successfully.");
        }
    }
}
