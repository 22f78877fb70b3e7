/*
 * Defines fixed, named script versions as static instances, each passing its version string to
 * ResourceVersion; the internal constructor means only this assembly can create further versions.
 */
using System.Web.UI;
using Privobex.Diagnostics;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.Controls.ClientScripting
{
    public sealed class ClientScriptVersion : ResourceVersion
    {
        internal ClientScriptVersion( string versionString )
            : base( versionString )
        { }

        public static readonly ClientScriptVersion jq123 = new ClientScriptVersion( "jq123" );
        public static readonly ClientScriptVersion jq152 = new ClientScriptVersion( "jq152" );
        public static readonly ClientScriptVersion jq161 = new ClientScriptVersion( "jq161" );
        public static readonly ClientScriptVersion prototype1601 = new ClientScriptVersion( "prototype1601" );
    }
}
