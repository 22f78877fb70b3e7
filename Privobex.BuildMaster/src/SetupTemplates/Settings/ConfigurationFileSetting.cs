using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    /// <summary>
    /// Identified in JSON by ConfigurationFileName, which comes before RequiresEdit here.
    /// </summary>
    public sealed class ConfigurationFileSetting : SetupTemplateSetting
    {
        [Persistent]
        public string ConfigurationFileName { get; set; } = "*";
        [Persistent]
        public bool RequiresEdit { get; set; }
    }
}
