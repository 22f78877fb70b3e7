/*
 * Setup template setting that persists an issue source name, which starts as "*" when not
 * assigned.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    public sealed class IssueSourceSetting : SetupTemplateSetting
    {
        [Persistent]
        public string IssueSourceName { get; set; } = "*";
    }
}
