/*
 * Lets an administrator switch the site's active user directory to the one whose id arrives in the
 * query string, inside a modal. The stored directory record is first turned into a directory
 * object, and the page stops with an explanatory error if that fails. It also stops if the license
 * allows only the built-in directory and the target is not built-in, or if the target directory
 * has no privileges assigned. Otherwise a credentials form is shown. On postback the credentials
 * are checked against the target directory and the user must hold the security-administration task
 * before the config is changed and the application shut down.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.UserDirectories;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;


namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.UserDirectories
{
    [CanonicalUrl("/administration/security/change-directory")]
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.Administration_Security)]
    internal sealed class ChangeUserDirectoryPage : BuildMasterSimplePage
    {
        private const BuildMasterLicenseType FreeLicenseType = BuildMasterLicenseType.Express;

        /// <summary>
        /// Shown in the deserialization error as the way to get out of a broken directory setup.
        /// </summary>
        internal const string ResetCommand = "bmservice.exe resetadminpassword";

        [QueryStringArgument]
        public int DirectoryId { get; set; }

        /// <summary>
        /// The DirectoryId argument becomes a query-string value, which the framework binds back to
        /// the DirectoryId property on the next request.
        /// </summary>
        public static string BuildUrl(int directoryId)
        {
            return HttpArgumentProvider.BuildUrl<ChangeUserDirectoryPage>(
                SimplePageBase.Arg(nameof(DirectoryId), directoryId)
            );
        }

        protected override void CreateChildControls()
        {
            // The target is looked up by the query-string id, and the active directory by the id
            // stored in web config; the active one only supplies its name to the warning text.
            var directoryTable = DB.UserDirectories_GetDirectories().FirstOrDefault(d => d.UserDirectory_Id == this.DirectoryId);
            var currentDirectory = DB.UserDirectories_GetDirectories().FirstOrDefault(d => d.UserDirectory_Id == BuildMasterConfig.Web.UserDirectoryId);

            UserDirectory directory;
            try
            {
                // Everything after this needs a live directory object, so a failure here ends the
                // page with only the error and a close button.
                directory = Factory.CreateUserDirectory(directoryTable);
            }
            catch (Exception ex)
            {
                this.MainContent.Add(
                    InfoBox.Error(
                        new P("There was an error deserializing this user directory. This is likely because its containing extension is not loaded, or it is misconfigured. ",
                            "User directories and the default Admin account can be reset by running: " + ResetCommand
                        ),
                        new P("The underlying error was: ", ex.Message)
                    ),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
                return;
            }

            // A key without the Ldap flag (or no key) allows only the built-in directory.
            var isExpress = LicensingInformation.Current.LicenseKey?.Ldap != true;

            this.Title = "Switch to " + directoryTable.UserDirectory_Name + " Directory";

            // Under that license a built-in target still passes, so switching back to the built-in
            // directory stays possible.
            if (isExpress && !(directory is BuiltInDirectory))
            {
                this.MainContent.Add(
                    InfoBox.Error(
                        new P("The Express (free) edition only supports using the built-in user directory.")
                    ),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
                return;
            }

            // Without at least one privilege row no account in the target directory could pass the
            // task check in the switch handler. The "Back" button returns to the directory list
            // rather than closing the modal.
            if (!DB.Security_GetPrivileges(DirectoryId, null).Any())
            {
                this.MainContent.Add(
                    InfoBox.Error(
                        new P("There are no privileges assigned for the specified user directory."),
                        new P("Go to the ", new A(TasksPage.BuildUrl(this.DirectoryId), "assign privileges") { Target = "_top" }, " page to add some.")
                    ),
                    new ActionButtonContainer(new ButtonLink(SelectUserDirectoryPage.BuildUrl(), "Back"))
                );
                return;
            }

            var txtUserName = new SimpleInput { Required = true };
            var txtPassword = new PasswordTextBox { Required = true };
            // Starts hidden; either failure branch in the handler makes it visible and appends its
            // message.
            var ctlErrorBox = new InfoBox(InfoBoxType.Error) { Visible = false };
            var switchButton = new PostBackButtonLink(
                "Switch to " + directoryTable.UserDirectory_Name,
                () =>
                {
                    // Credentials are validated against the target directory, not the current one,
                    // so the account must already exist where the user is about to be redirected.
                    var user = directory.TryGetAndValidateUser(txtUserName.Value, txtPassword.Text);
                    if (user == null)
                    {
                        ctlErrorBox.Visible = true;
                        ctlErrorBox.Controls.Add(new LiteralHtml("Invalid credentials. The user name or password is incorrect."));
                        return;
                    }

                    var authorizer = new TaskChecker();
                    var task = new ScopedTask(BuildMasterSecuredTask.Administration_Security);
                    // A result of zero or less means no privilege covering the
                    // security-administration task was found for this user, so the switch is
                    // refused.
                    if (authorizer.FindPrivilege(user, ref task) <= 0)
                    {
                        ctlErrorBox.Visible = true;
                        ctlErrorBox.Controls.Add(
                            new LiteralHtml("User " + user.Name + " does not have permission to perform the the " + BuildMasterSecuredTask.Administration_Security.ToString() + " task.", true)
                        );
                        return;
                    }

                    // These two settings are written only after both checks pass. Integrated
                    // authentication is turned off together with the switch.
                    BuildMasterConfig.Web.UserDirectoryId = this.DirectoryId;
                    BuildMasterConfig.Web.IntegratedAuthenticationEnabled = false;

                    this.CloseModalWindow(true);

                    // After the config change the current forms-authentication ticket is dropped
                    // and ASP.NET is asked to shut the application domain down, so the current
                    // sign-in does not carry over.
                    FormsAuthentication.SignOut();
                    HostingEnvironment.InitiateShutdown();
                }
            );

            this.MainContent.Add(
                InfoBox.Warning(
                        new P("When you change user directories, you will no longer be able to sign in using the current directory (", currentDirectory.UserDirectory_Name, "). Provide credentials for an account in the new directory that has the " + BuildMasterSecuredTask.Administration_Security.ToString() + " task to proceed."),
                        new P("To configure privileges for this directory, go to the ", new A(TasksPage.BuildUrl(this.DirectoryId), "assign privileges") { Target = "_top" }, " page.")
                ),
                new SlimFormField("User name:", txtUserName),
                new SlimFormField("Password:", txtPassword),
                ctlErrorBox,
                new ActionButtonContainer(
                    switchButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
