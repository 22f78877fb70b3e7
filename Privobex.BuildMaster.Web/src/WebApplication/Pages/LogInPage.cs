/*
 * Log-in page that can be reached without a license or authentication. It shows a username and
 * password form. The postback handler checks the credentials through WebSecurity.GetUser, sets a
 * forms-authentication cookie and redirects either to a local ReturnUrl or to the overview page.
 * Around the form it shows a warning on a Free license with a non-built-in directory, a warning
 * while the default Admin credentials are enabled, and an anonymous-access notice when a ReturnUrl
 * is present. Failed attempts and exceptions make an error box visible.
 */
using System;
using System.DirectoryServices;
using System.Web;
using System.Web.Security;
using Privobex.Extensibility.UserDirectories;
using Privobex.Licensing;
using Privobex.Web;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Licensing;
using Privobex.Extensibility.SecureResources;
using Privobex.BuildMaster.Web;
using Privobex.Security;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.TabControls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    [LicenseNotRequired]
    [PageTitle("Log In to BuildMaster")]
    [CanonicalUrl("/log-in")]
    [AuthenticationNotRequired]
    internal sealed class LogInPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Optional query-string value used both as the redirect target after log-in and to decide
        /// whether the anonymous notice appears.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }

        /// <summary>
        /// By default the current request's path and query become the return target, so the user
        /// comes back to the page they asked for. With no current HttpContext, the value is null
        /// and no ReturnUrl is added.
        /// </summary>
        public static string BuildUrl(bool setReturnUrl = true)
        {
            return BuildUrl(setReturnUrl ? HttpContext.Current?.Request.Url.PathAndQuery : null);
        }
        /// <summary>
        /// Escaping keeps characters such as ? and &amp; in the return target from breaking the
        /// outer query. For example, "/apps?id=3" becomes "?ReturnUrl=%2Fapps%3Fid%3D3".
        /// </summary>
        public static string BuildUrl(string returnUrl)
        {
            string args = "";

            if (returnUrl != null)
                args = "?ReturnUrl=" + Uri.EscapeDataString(returnUrl);

            return HttpArgumentProvider.BuildUrl<LogInPage>() + args;
        }
        /// <summary>
        /// Runs the base resource setup first, then adds the side-by-side stylesheet and script.
        /// </summary>
        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();
            this.IncludeClientResource(this.GetSideBySideStyleSheetResource());
            this.IncludeClientResource(this.GetSideBySideJavaScriptResource());
        }
        protected override void CreateChildControls()
        {
            // Decides whether the footer note asking for domain credentials is shown.
            bool isBuiltInUser = WebSecurity.UsingOnlyBuiltIn;

            var secureDialog = new SimpleVirtualCompositeControl();

            // Any failure while reading the license or creating the user directory is swallowed,
            // so the log-in page still renders, just without the Free-edition warning.
            try
            {
                if (LicensingInformation.Current.LicenseKey.LicenseType == BuildMasterLicenseType.Free)
                {
                    var activeDirectory = Factory.CreateUserDirectory(BuildMasterConfig.Web.UserDirectoryId);
                    if (!(activeDirectory is BuiltInDirectory))
                        secureDialog.Controls.Add(
                            new InfoBox(InfoBoxType.Warning, "Although LDAP / Active Directory is enabled, this feature is not available in BuildMaster Free. ",
                            "Use your Built-in Directory Username and Password to log-in.")
                        );
                }
            }
            catch
            { }

            // The "auto-login" button only links to "#" and has no server handler here.
            var adminWarningControl = new SimpleVirtualCompositeControl(
                new InfoBox(InfoBoxType.Error,
                    new H2("This BuildMaster instance is not secure.")
                ),
                new P("The default administration account created during installation still exists:"),
                new Ul(
                    new Li("Username: ", new Element("code", "Admin")),
                    new Li("Password: ", new Element("code", "Admin"))
                ),
                new P("This message will go away if you change the password, delete the default user, or enable active directory authentication."),
                new ActionButtonContainer(
                    new ButtonLink()
                    {
                        ID = "auto-login",
                        InnerText = "Log In as Admin/Admin",
                        Class = "button red",
                        Href = "#"
                    }
                )
            );

            // Shown only while WebSecurity reports that the default admin credentials are enabled.
            adminWarningControl.Visible = WebSecurity.DefaultAdminCredentialsEnabled;

            // Both fields are required, and browser autocomplete is allowed.
            var txtUserName = new ValidatingTextBox() { Required = true, ID = "login-user", AllowBrowserAutoComplete = true };
            var txtPassword = new PasswordTextBox() { Required = true, ID = "login-password", AllowBrowserAutoComplete = true };
            // Hidden until a failed attempt or an exception makes it visible.
            var ctlLogInError = new InfoBox(InfoBoxType.Error, new P("Your login attempt was not successful. Please try again.")) { Visible = false };

            // The lambda runs on postback when the button is clicked and can read the text the
            // user entered.
            var btnLogIn = new PostBackButtonLink(
                "Log In",
                () =>
                {
                    try
                    {

                        var user = WebSecurity.GetUser(txtUserName.Text, txtPassword.Text);
                        // A null user means the credentials were rejected, so the error is shown
                        // and no cookie is set.
                        if (user == null)
                        {
                            ctlLogInError.Visible = true;
                            return;
                        }

                        // The false argument issues a session cookie rather than a persistent one.
                        FormsAuthentication.SetAuthCookie(user.Name, false);

                        // A ReturnUrl of "/" is treated the same as none and goes to the overview
                        // page. Any value that fails IsLocalUrl also falls back to the overview
                        // page.
                        if (!string.IsNullOrEmpty(this.ReturnUrl) && this.ReturnUrl != "/" && IsLocalUrl(this.ReturnUrl))
                        {
                            this.Context.Response.Redirect(this.ReturnUrl);
                        }
                        else
                        {
                            this.Context.Response.Redirect(BuildMasterOverviewPage.BuildUrl());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exception messages are shown to the user. For one specific COM error
                        // code, an extra hint about domain names is added.
                        ctlLogInError.Visible = true;
                        ctlLogInError.Controls.Add(new P(ex.Message));
                        if (ex is DirectoryServicesCOMException comException && comException.ErrorCode == -2147016661)
                            ctlLogInError.Controls.Add(new P("A referral typically means the domain name is incorrect (e.g. user@domain.com instead of user@domain.local)."));
                    }
                }
            );

            btnLogIn.ID = "login-button";

            // The error box sits above the user name, password and button rows.
            var ctlLogInForm = new Div(
                ctlLogInError,
                new Div(
                    new Element("label", "User name:"),
                    txtUserName
                ),
                new Div(
                    new Element("label", "Password:"),
                    txtPassword
                ),
                new ActionButtonContainer(
                    btnLogIn
                )
            )
            {
                Class = "login-form"
            };

            // Page order is logo, anonymous notice, Free-edition warning, default-admin warning,
            // the form and the directory note. The anonymous notice appears only for an anonymous
            // user who arrived with a ReturnUrl.
            this.MainContent.Add(
                new ContentContainer(
                    new Div(
                        new Div(
                            new Img
                            {
                                Src = "/Resources/Images/Layout/logo.png",
                                Alt = "BuildMaster"
                            }
                        ) { Class = "logo" },
                        new InfoBlock("The page you are attempting to access requires authentication and you are currently browsing as the anonymous user.")
                        {
                            BlockType = InfoBlockType.Warning,
                            Solid = false,
                            Visible = WebUserContext.IsAnonymous && ReturnUrl != null,
                            Style = "text-align: left"
                        },
                        secureDialog,
                        adminWarningControl,
                        ctlLogInForm,
                        new P(!isBuiltInUser ? "*Log in with your domain username and password" : string.Empty) { Class = "directory-info" }
                    ) { Class = "log-in-page" }
                )
            );
        }

        /// <summary>
        /// Explicit empty implementation, so privilege checks always pass for this page.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            // no special privileges needed
        }

        /// <summary>
        /// Accepts only root-relative paths. The first character must be '/', no control characters
        /// are allowed, and the second character must not be '/' or '\'. Either of those would be
        /// read as a link to another host. For example, "/builds" passes, while "//example.com" and
        /// "/\example.com" fail.
        /// </summary>
        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url[0] != '/')
                return false;

            foreach (char c in url)
            {
                if (char.IsControl(c))
                    return false;
            }

            return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
        }
    }
}
