/*
 * Setup template setting that persists a variable name and its initial value as strings.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    public sealed class VariableSetting : SetupTemplateSetting
    {
        [Persistent]
        public string VariableName { get; set; }
        [Persistent]
        public string InitialValue { get; set; }
    }
}
