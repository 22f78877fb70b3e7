/*
 * Setup template setting that persists a text template name and a flag for whether it requires
 * editing.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    public sealed class TextTemplateSetting : SetupTemplateSetting
    {
        [Persistent]
        public string TextTemplateName { get; set; }

        [Persistent]
        public bool RequiresEdit { get; set; }
    }
}
