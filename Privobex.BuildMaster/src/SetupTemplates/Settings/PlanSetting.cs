/*
 * Setup template setting that persists a plan name and a flag for whether it requires editing.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    public sealed class PlanSetting : SetupTemplateSetting
    {
        [Persistent]
        public string PlanName { get; set; }
        [Persistent]
        public bool RequiresEdit { get; set; }
    }
}
