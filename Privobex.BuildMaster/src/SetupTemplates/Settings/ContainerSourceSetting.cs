/*
 * Setup template setting that persists a flag for whether a container source is required, along
 * with a resource name and an initial prefix.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    public sealed class ContainerSourceSetting : SetupTemplateSetting
    {
        [Persistent]
        public bool ContainerSourceRequired { get; set; }
        [Persistent]
        public string ResourceName{ get; set; }
        [Persistent]
        public string InitialPrefix { get; set; }

    }
}
