/*
 * Writes a plain-text diagnostic report on integrated authentication for the current request:
 * whether it is enabled, the LOGON_USER server variable, the active user directory, and how the
 * LDAP and multi-domain Active Directory lookups resolve that user. Every line goes through
 * WriteLine, which uses the context stored at the start of ProcessRequest, so that assignment must
 * come first. Errors are written into the report instead of failing the request.
 */
using System.ComponentModel;
using System.Web;
using Privobex.BuildMaster.Web.Security.UserDirectories;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Debug
{
    [CanonicalUrl("/debug/integrated-auth")]
    internal sealed class IntegratedAuthHandler : SimpleHandler
    {
        private HttpContext context;

        protected override void ProcessRequest(HttpContext context)
        {
            this.context = context;
            this.context.Response.ContentType = "text/plain";
            this.WriteLine($"IntegratedAuthEnabled:\t{BuildMasterConfig.Web.IntegratedAuthenticationEnabled}");
            this.WriteLine("LOGON_USER:\t\t" + context.Request.ServerVariables["LOGON_USER"]);

            try
            {
                // This inner catch keeps a failure in describing the user directory from skipping
                // the domain lookups that follow.
                try
                {
                    this.WriteLine("---------");
                    this.WriteLine("Current User Directory:");
                    // Prefers the DisplayName attribute of the directory's type and falls back to
                    // the bare type name.
                    var currentDescription = WebUserContext.CurrentUserDirectory
                        .GetType()
                        .GetCustomAttribute<DisplayNameAttribute>()?.DisplayName
                        ?? WebUserContext.CurrentUserDirectory.GetType().Name;
                    this.WriteLine(currentDescription);
                }
                catch (System.Exception ex)
                {
                    this.WriteLine("Error getting current user directory: " + ex);
                }

                this.WriteLine("---------");
                // When parsing yields null, the report ends here and neither directory is queried.
                var domainId = DomainId.Parse(context.Request.ServerVariables["LOGON_USER"]);
                if (domainId == null)
                {
                    WriteLine("DomainId was parsed as null, cannot search for user.");
                    return;
                }

                this.WriteLine("Domain:\t\t" + domainId.Domain);
                this.WriteLine("Id:\t\t" + domainId.Id);
                this.WriteLine("---------");
                this.WriteLine("Default LDAP directory:");
                var ldapUser = new LdapDirectory().TryGetUser(domainId.Id);
                if (ldapUser == null)
                    this.WriteLine("Username not found.");
                else
                    this.WriteLine("Username:\t\t" + ldapUser.Name);


                var messages = new System.Collections.Generic.List<string>();
                this.WriteLine("---------");
                this.WriteLine("Default AD Multiple Domain Forest directory:");
                var adMultipleDomain = new MultiDomainActiveDirectory();
                // Collects messages raised while LOGON_USER is parsed, so they can be printed
                // after the result.
                adMultipleDomain.MessageLogged += (s, e) => messages.Add(e.Message);
                var matchedUser = adMultipleDomain.TryParseLogonUser(context.Request.ServerVariables["LOGON_USER"]);
                if (matchedUser == null)
                    this.WriteLine("Could not parse LOGON_USER.");
                else
                    this.WriteLine("LOGON_USER parsed as: " + matchedUser.Name);

                this.WriteLine("Additional messages:");
                foreach (var m in messages)
                    this.WriteLine(" - " + m);

                // The list is cleared so that the second Additional messages block lists only what
                // is logged after the parse, during the trusted-domain lookup.
                messages.Clear();
                this.WriteLine("Trusted Domains:");
                foreach (var d in adMultipleDomain.GetTrustedDomains())
                    this.WriteLine(" - " + d);

                this.WriteLine("Additional messages:");
                foreach (var m in messages)
                    this.WriteLine(" - " + m);
            }
            catch (System.Exception ex)
            {
                this.WriteLine();
                this.WriteLine("Exception occurred: " + ex);
            }
        }

        /// <summary>
        /// Appends CRLF to the line; called with no argument, it writes an empty line.
        /// </summary>
        private void WriteLine(string line = null)
        {
            this.context.Response.Write(line + "\r\n");
        }
    }
}
