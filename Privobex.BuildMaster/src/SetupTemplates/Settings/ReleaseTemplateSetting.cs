/*
 * Setup template setting that persists a single release template name.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    public sealed class ReleaseTemplateSetting : SetupTemplateSetting
    {
        [Persistent]
        public string ReleaseTemplateName { get; set; }
    }
}
