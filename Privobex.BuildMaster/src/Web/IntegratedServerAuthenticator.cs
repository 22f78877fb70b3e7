/*
 * Picks the HttpListener authentication scheme from the integrated-authentication setting alone
 * and ignores the request itself.
 */
using System.Net;

namespace Privobex.BuildMaster.Web;

public static class IntegratedServerAuthenticator
{
    public static AuthenticationSchemes BuildMasterAuthenticationSchemeSelector(HttpListenerRequest httpRequest)
    {
        try
        {
            return BuildMasterConfig.Web.IntegratedAuthenticationEnabled ? AuthenticationSchemes.IntegratedWindowsAuthentication : AuthenticationSchemes.Anonymous;
        }
        catch
        {
            // If reading the setting throws, every request falls back to anonymous.
            return AuthenticationSchemes.Anonymous;
        }
    }
}
