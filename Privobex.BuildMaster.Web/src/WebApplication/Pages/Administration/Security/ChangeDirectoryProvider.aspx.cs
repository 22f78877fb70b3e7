/*
 * Renders an administration page that switches the user directory between the built-in provider
 * and an LDAP provider. CreateChildControls loads both providers through
 * CreateAndValidateProviders, which stores each instance and database id in fields. If that step
 * throws, the page shows only a warning. Otherwise it branches on the directory now in use: for
 * the built-in one, CreateLdapDirectoryControls checks the Windows identity and its LDAP
 * privileges before offering a switch; for anything else, CreateUserDirectoryControls offers a
 * switch back. Each switch button's click handler writes the new provider id and the
 * integrated-authentication flag, signs the user out and redirects.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Providers.UserDirectory;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Server;
using AdminOverviewPage = Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AdministrationOverviewPage;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    /// <summary>
    /// The SecuredTaskRequired attribute limits the page to users who may manage the security
    /// configuration.
    /// </summary>
    [PageFree.PageTitle("User Directory & Authentication Configuration")]
    [Privobex.Web.PageFree.CanonicalUrl("/administration/security/change-directory-provider")]
    [Tag("ldap")]
    [Tag("security")]
    [Tag("users")]
    [SecuredTaskRequired(SecuredTask.ManageSecurityConfiguration)]
    [Tag("security")]
    [Tag("users")]
    sealed class ChangeDirectoryProviderPage : CanonicalPageBase
    {
        /// <summary>
        /// These four fields are filled only by CreateAndValidateProviders. The control builders
        /// and their click handlers read them afterwards.
        /// </summary>
        private LdapUserDirectoryProvider ldapDirectory;
        private BuildMasterUserDirectoryProvider bmasDirectory;
        private int ldapDirectoryId;
        private int bmasDirectoryId;

        public static string BuildUrl()
        {
            return Privobex.Web.Controls.PageBase.BuildBaseUrl<ChangeDirectoryProviderPage>();
        }

        protected override void CreateChildControls()
        {
            // The last breadcrumb entry has an empty URL because it stands for the current page.
            this.MainContent.Add(
                new Breadcrumb{
                    {"Admin", AdminOverviewPage.BuildUrl()},
                    {"User Directory & Authentication Configuration", string.Empty}
                }
            );

            // Any failure while loading providers, including the count check and the Single
            // lookups, is caught here. Its message is shown to the user.
            try
            {
                this.CreateAndValidateProviders();
            }
            catch (Exception ex)
            {
                this.MainContent.Add(
                    new InfoBox(
                        InfoBox.InfoBoxTypes.Warning,
                        new P("This page expects exactly two user directory providers (LDAP and Built-in) to be available. "),
                        new P("Please use advanced settings to configure the current user directory. "),
                        new P("The specific error was: " + ex.Message)
                    )
                );

                // Returning here skips the switch controls, which would otherwise read provider
                // fields that may still be unset.
                return;
            }

            // If the built-in directory is active, the page offers the LDAP switch. In every other
            // case it offers the switch back to the built-in directory.
            if (WebUserContext.Directory is BuildMasterUserDirectoryProvider)
                this.CreateLdapDirectoryControls();
            else
                this.CreateUserDirectoryControls();
        }

        private void CreateAndValidateProviders()
        {
            // Each directory provider row is paired with an instance created from its id. ToList
            // materializes the result once, so the count and the two Single lookups do not run the
            // query again.
            var providers = StoredProcs
                .Providers_GetProviders(ProviderTypes.Directory, null, null)
                .Execute()
                .Select(
                    p => new
                    {
                        provider = Util.Providers.CreateProviderFromId<UserDirectoryProviderBase>(p.Provider_Id),
                        data = p
                    }
                ).ToList();

            // Any count other than exactly two throws, whether there are fewer or more providers.
            if (providers.Count != 2) throw new InvalidOperationException("More than two directory providers.");

            // Single throws unless exactly one of the two is LDAP. For example, two LDAP providers
            // fail here, because there is no built-in one and the second lookup could not succeed.
            var providerA = providers.Single(p => p.provider is LdapUserDirectoryProvider);
            this.ldapDirectory = (LdapUserDirectoryProvider)providerA.provider;
            this.ldapDirectoryId = providerA.data.Provider_Id;

            var providerB = providers.Single(p => p.provider is BuildMasterUserDirectoryProvider);
            this.bmasDirectory = (BuildMasterUserDirectoryProvider)providerB.provider;
            this.bmasDirectoryId = providerB.data.Provider_Id;
        }
        private void CreateUserDirectoryControls()
        {
            var btnSwitch = new Button
            {
                Text = string.Format("Switch to {0}", this.bmasDirectory.ToString()),
                CssClass = "button"
            };

            // Order matters here: the provider id and the authentication flag are saved before
            // sign-out. The redirect to the login page then ends the response, so nothing after it
            // renders.
            btnSwitch.Click += (s, e) =>
            {
                Privobex.BuildMaster.Configuration.CoreExConfig.DirectoryProvider = this.bmasDirectoryId;
                WebConfig.IntegratedAuthenticationEnabled = false;
                System.Web.Security.FormsAuthentication.SignOut();
                Response.Redirect(LogInPage.BuildUrl(true), true);
            };

            this.MainContent.Add(
                new InfoBox(
                    InfoBox.InfoBoxTypes.Information,
                    new P { InnerHtml = "BuildMaster is currently using the <b>" + this.ldapDirectory + "</b> directory, and may be switched back to using the built-in user directory." },
                    new P("Note that changing the directory will also log you out."),
                    btnSwitch
                )
            );
        }
        private void CreateLdapDirectoryControls()
        {
            var windowsIdentity = this.Context.Items["ORIGINAL_LOGON_USER"].ToString();
            var windowsUsername = windowsIdentity.Split('\\').LastOrDefault();
            // This flag controls whether the final box with the LDAP switch button is shown. Any
            // failed check below clears it.
            var isSupported = true;

            // The integrated-server branch leaves isSupported true even when no identity was
            // found.
            if (IntegratedServer.IsUsingIntegratedServer(this.Request))
            {
                this.MainContent.Add(
                    new InfoBox(
                        InfoBox.InfoBoxTypes.Information,
                        new P("You are using the BuildMaster Integrated Web Server, which supports Windows Authentication without any additional web server configuration.")
                    )
                );
            }
            else if (string.IsNullOrWhiteSpace(windowsIdentity))
            {
                isSupported = false;
                this.MainContent.Add(
                    new InfoBox(
                        InfoBox.InfoBoxTypes.Warning,
                        new P
                        {
                            InnerHtml = "The LOGON_USER server variable is empty. In order for it to be populated, IIS must be configured to use Integrated Windows Authentication. Please consult our " +
                                "<a href=\"http://vendor.example/support/documentation/buildmaster/auditing-and-compliance/security/ldap-configuration\" target=\"_blank\">documentation topic</a> for more information on how to configure IIS."
                        },
                        new P
                        {
                            InnerHtml = "If you have enabled Windows Authentication and disabled Anonymous Authentication, this may also occur if you are running a local instance of IIS that is not accessed through a host name visible " +
                                "by other machines in your domain. If this is the case, ensure that the host name used to access BuildMaster is visible to the domain (such as the machine name, " +
                                "e.g. http://" + Environment.MachineName + this.Request.ApplicationPath + ")"
                        }
                     )
                );
            }
            else
                this.MainContent.Add(
                    new InfoBox(
                        InfoBox.InfoBoxTypes.Information,
                        new P("Your current Windows Identity \"" + windowsIdentity + "\" was discovered by BuildMaster. IIS Integrated Windows Authentication has been configured successfully.")
                    )
                );
            // The LDAP lookup and the privilege check run only when there is an identity. With an
            // empty identity, the switch stays visible only in the integrated-server case.
            if (!string.IsNullOrWhiteSpace(windowsIdentity))
            {
                // The lookup uses the name without its domain, while the messages show the full
                // identity.
                var ldapUser = this.ldapDirectory.GetUser(windowsUsername);

                if (ldapUser == null)
                {
                    this.MainContent.Add(
                        new InfoBox(
                            InfoBox.InfoBoxTypes.Warning,
                            new P
                            {
                                InnerHtml = "Your current Windows identity \"" + windowsIdentity + "\" could not be found in the <b>" + this.ldapDirectory + "</b> directory and therefore BuildMaster cannot automatically assign privileges to it."
                            }
                        )
                    );

                    isSupported = false;
                }
                else
                {
                    // Group names are joined with commas, so groups Dev and Ops are passed as
                    // "Dev,Ops". A result of No means that neither the user nor any of its groups
                    // has any task.
                    var hasaccess = StoredProcs.Security_IsAuthorizedForAnyTask(this.ldapDirectoryId, ldapUser.UserName, string.Join(",", ldapUser.Groups), null).Execute();
                    if (hasaccess == YN.No)
                    {
                        isSupported = false;

                        var warning = new InfoBox(
                            InfoBox.InfoBoxTypes.Warning,
                            new LiteralControl("<p>Your current Windows identity \"" + windowsIdentity + "\" does not have any "),
                            new A { Href = PrivilegesOverviewPage.BuildUrl(this.ldapDirectoryId), InnerText = "privileges" },
                            new LiteralControl(" set up in BuildMaster and switching the provider would result in BuildMaster becoming inaccessible.</p>")
                        );

                        // This takes the first role named exactly "Administrator". If there is no
                        // such role, the grant button is not offered.
                        var adminRole = StoredProcs.Security_GetRoles(null).Execute().Where(r => r.Role_Name == "Administrator").FirstOrDefault();
                        if (adminRole != null)
                        {
                            // The identity fills the {0} placeholder in the message.
                            Privobex.Web.Controls.CExtensions.AddLiteral(warning.Controls, "<p>Since there is an \"Administrator\" role in the system, you may grant your Windows identity \"{0}\" the privilege to perform the Administrator role.</p>", windowsIdentity);
                            var btnGrantAdmin = new Button()
                            {
                                Text = "Grant Administrator Role to Windows Identity",
                                CssClass = "button"
                            };

                            btnGrantAdmin.Click += (s, e) =>
                            {
                                // Grants the Administrator role to the LDAP user under the LDAP
                                // directory id. Redirecting to this page then rebuilds it, so the
                                // privilege check runs again.
                                StoredProcs.Security_AddPrivilege(null, this.ldapDirectoryId, ldapUser.UserName, "U", adminRole.Role_Id, null, null, null, "G").Execute();
                                this.Response.Redirect(BuildUrl());
                            };
                            warning.Controls.Add(btnGrantAdmin);
                        }
                        this.MainContent.Add(warning);
                    }
                    else
                    {
                        this.MainContent.Add(
                            new InfoBox(
                                InfoBox.InfoBoxTypes.Information,
                                new P("Your current Windows identity \"" + windowsIdentity + "\" has at least one privilege assigned to it or a to a group in which it belongs.")
                            )
                        );
                    }
                }
            }
            var btnSwitch = new Button
            {
                Text = string.Format("Switch to {0}", this.ldapDirectory.ToString()),
                CssClass = "button"
            };

            // The handler is the mirror of the built-in switch: it saves the LDAP provider id and
            // turns integrated authentication on before sign-out. It then returns to this page
            // instead of the login page.
            btnSwitch.Click += (s, e) =>
            {
                Privobex.BuildMaster.Configuration.CoreExConfig.DirectoryProvider = this.ldapDirectoryId;
                WebConfig.IntegratedAuthenticationEnabled = true;
                System.Web.Security.FormsAuthentication.SignOut();
                this.Response.Redirect(BuildUrl(), true);
            };

            this.MainContent.Add(
                new InfoBox(
                    InfoBox.InfoBoxTypes.Information,
                    new P { InnerHtml = "BuildMaster is currently using the <b>" + this.bmasDirectory + "</b> directory, and may be switched back to using the " + this.ldapDirectory + " directory." },
                    new P("Note that changing the directory will also log you out, which may cause you to become locked out of BuildMaster, you may reset the provider using the Admin Tool installed with BuildMaster found under \\Service subdirectory under "),
                     btnSwitch
                )
                {
                    // Hides the whole box, including the switch button, when any check above
                    // failed. That keeps the user from switching to a directory that would leave
                    // them without access.
                    Visible = isSupported
                }
            );
        }
    }
}
