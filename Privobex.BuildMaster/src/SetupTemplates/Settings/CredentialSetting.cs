/*
 * Setup template setting that persists a credential's type and name, both as plain strings.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates.Settings
{
    public sealed class CredentialSetting : SetupTemplateSetting
    {
        [Persistent]
        public string CredentialType { get; set; }
        [Persistent]
        public string CredentialName { get; set; }
    }
}
