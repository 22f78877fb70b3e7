/*
 * Builds a modal for switching the active user directory. Each stored directory is loaded and
 * instantiated, with a failed creation kept as a null instance. Each one becomes a pick-list item
 * linking to the change page for that directory, and the item for the configured directory is
 * hidden. A status box above the list depends on the license and the current directory: a warning
 * when the license lacks the Ldap flag, the member names when the current directory is hybrid, and
 * otherwise its name with a link to the advanced page.
 */
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Extensibility.UserDirectories;
using Privobex.Extensions.UserDirectories;
using Privobex.Licensing;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.UserDirectories
{
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageSecurity)]
    [Privobex.Web.PageFree.PageTitle("Change User Directory")]
    [Privobex.Web.PageFree.ModalPage(MinimumWidth = 640, MinimumHeight = 350)]
    [Privobex.Web.PageFree.CanonicalUrl("/administration/security/select-directory")]
    internal sealed class SelectUserDirectoryPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<SelectUserDirectoryPage>();
        }

        protected override void CreateChildControls()
        {
            int directoryId = BuildMasterConfig.Web.UserDirectoryId;
            // This is true unless a current license exists and its Ldap flag is true. A missing
            // license, a missing key or a false flag all count, because != true treats null as not
            // true.
            bool licenseKeyIsCoreStarterOrExpress = BuildMaster.Licensing.LicensingInformation.Current?.LicenseKey?.Ldap != true;
            string appName = "BuildMaster";

            // ToArray materialises the results once, so the pick list, the current-directory
            // lookup and the hybrid name lookup below all reuse the same rows and instances.
            var directories = DB.UserDirectories_GetDirectories()
                .Select(info =>
                {
                    // A null instance marks a directory whose creation threw; it is still listed,
                    // with an error text as its description.
                    UserDirectory instance = null;
                    try
                    {
                        //deliberately catch this to render that the instance is invalid
                        instance = BuildMaster.Factory.CreateUserDirectory(info);
                    }
                    catch { }

                    return new { info, instance };
                })
                .ToArray();

            // GetDescription is called only when an instance exists, and the fallback text is
            // shown otherwise. The configured directory's item is built but hidden, so it cannot
            // be picked again.
            var items = directories.Select(d => new PickListItem(ChangeUserDirectoryPage.BuildUrl(d.info.UserDirectory_Id), d.info.UserDirectory_Name, d.instance?.GetDescription().ToString() ?? "Error deserializing description")
            {
                Visible = d.info.UserDirectory_Id != directoryId
            });

            // This is null when no stored directory has the configured ID.
            var mainDirectory = directories.FirstOrDefault(d => d.info.UserDirectory_Id == BuildMasterConfig.Web.UserDirectoryId)?.info;

            InfoBox box;
            if (licenseKeyIsCoreStarterOrExpress)
            {
                // This branch wins whenever the flag above is true, regardless of which directory
                // is configured.
                box = new InfoBox(InfoBoxType.Warning, new P(appName + " Express only supports the built in user directory."));
            }
            else if (BuildMaster.Factory.CreateUserDirectory(mainDirectory) is HybridUserDirectory hud)
            {
                // Each member ID is mapped to its name in the loaded list, and an ID not found
                // becomes "(unknown)". For example, IDs 1 and 7 with only ID 1 stored, named
                // Default, give "Default, (unknown)".
                var driveNames = hud.DirectoryIDs.Select(id => directories.FirstOrDefault(d => d.info.UserDirectory_Id == id)?.info.UserDirectory_Name ?? "(unknown)");
                box = new InfoBox(InfoBoxType.Information, new P(appName + " is currently using multiple user directories: " + string.Join(", ", driveNames)));
            }
            else
            {
                var msg = new[]
                {
                    new P(appName + " is currently using the " + mainDirectory.UserDirectory_Name + " user directory."),
                    new P("Note you can combine user multiple directories under ", new A(ManageUserDirectoriesPage.BuildUrl(), "Advanced") { Target = "_top" }, ".")
                };
                box = new InfoBox(InfoBoxType.Information, msg);
            }

            this.MainContent.Add(
                box,
                new PickList(items),
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(new ButtonLink(ManageUserDirectoriesPage.BuildUrl(), "Advanced") { Class = "button solid grey", Target = "_top" }),
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
