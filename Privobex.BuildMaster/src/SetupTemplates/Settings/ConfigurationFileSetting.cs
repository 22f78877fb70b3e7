using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    /// <summary>
    /// Identified in JSON by RequiresEdit, which comes before ConfigurationFileName here.
    /// </summary>
    public sealed class ConfigurationFileSetting : SetupTemplateSetting
    {
        [Persistent]
        public bool RequiresEdit { get; set; }
        [Persistent]
        public string ConfigurationFileName { get; set; } = "*";
    }
}
