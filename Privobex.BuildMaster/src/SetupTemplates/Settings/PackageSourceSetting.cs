/*
 * Setup template setting that persists only a flag for whether a package source is required.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    public sealed class PackageSourceSetting : SetupTemplateSetting
    {
        [Persistent]
        public bool PackageSourceRequired { get; set; }
    }
}
