/*
 * Setup template setting that persists the name of a build trigger in BuildTriggerName.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    public sealed class BuildTriggerSetting : SetupTemplateSetting
    {
        [Persistent]
        public string BuildTriggerName { get; set; }
    }
}
