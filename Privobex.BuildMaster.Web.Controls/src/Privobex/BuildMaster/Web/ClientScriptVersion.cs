using ScriptVersion = Privobex.BuildMaster.Web.Controls.ClientScripting.ClientScriptVersion;

namespace Privobex.BuildMaster.Web
{
    /// <summary>
    /// The script generations under the name the client script catalogue uses for them: the same
    /// instances as <see cref="ScriptVersion"/>, so maps and compatibility lists compare equal.
    /// </summary>
    public static class ClientScriptVersion
    {
        public static readonly ScriptVersion jq123 = ScriptVersion.jq123;
        public static readonly ScriptVersion jq152 = ScriptVersion.jq152;
        public static readonly ScriptVersion jq161 = ScriptVersion.jq161;
        public static readonly ScriptVersion prototype1601 = ScriptVersion.prototype1601;
    }
}
