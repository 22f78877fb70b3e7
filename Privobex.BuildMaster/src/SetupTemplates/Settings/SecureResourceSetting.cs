/*
 * Setup template setting that persists a single secure resource name.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    public sealed class SecureResourceSetting : SetupTemplateSetting
    {
        [Persistent]
        public string SecureResourceName { get; set; }
    }
}
