/*
 * Setup template setting that persists a single pipeline name.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    public sealed class PipelineSetting : SetupTemplateSetting
    {
        [Persistent]
        public string PipelineName { get; set; }
    }
}
