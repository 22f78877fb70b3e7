/*
 * Serves as the shared base for the security administration pages. It reads an optional
 * UserDirectoryId from the query string, defaulting to the configured web directory, and loads
 * that directory lazily. CreateChildControls builds the Users, Groups and Tasks tabs into one
 * container and lets the derived page fill it through AddMainContent. It then adds a banner whose
 * directory drop-down is registered as a filter over that container. The helpers build URLs that
 * drop the directory argument when it is the default, and create a test-privileges button and
 * notices for external and hybrid directories.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Extensibility;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    internal abstract class SecurityPageBase : BuildMasterSimplePage
    {
        /// <summary>
        /// The factory lambda reads UserDirectoryId only when Value is first accessed, so an id
        /// assigned after construction, such as one bound from the query string, is the one loaded.
        /// </summary>
        private readonly Lazy<UserDirectory> userDirectory;

        [QueryStringArgument(IsOptional = true)]
        public int UserDirectoryId { get; set; }=BuildMasterConfig.Web.UserDirectoryId;

        /// <summary>
        /// With a configured default of 1, passing null or 1 yields the bare page URL, while
        /// passing 5 adds a UserDirectoryId=5 argument.
        /// </summary>
        protected static string BuildUrlBase<TPage> (int? userDirectoryId) where TPage : SecurityPageBase, new() =>
            userDirectoryId == null || userDirectoryId == BuildMasterConfig.Web.UserDirectoryId ?
            HttpArgumentProvider.BuildUrl<TPage>() : HttpArgumentProvider.BuildUrl<TPage>(Arg("UserDirectoryId", userDirectoryId));

        public SecurityPageBase ()
        {
            this.userDirectory = new Lazy<UserDirectory>(() => Factory.CreateUserDirectory(this.UserDirectoryId));
        }

        public UserDirectory UserDirectory => this.userDirectory.Value;

        protected abstract void AddMainContent(ContentContainer mainContent);

        protected sealed override void CreateChildControls()
        {
            // Touching Value here triggers the lazy load; if the factory returns null, rendering
            // stops before any controls are built.
            if (this.userDirectory.Value == null) throw new ArgumentException("Unable to load the specified user directory");

            // A tab is marked selected only when the runtime page type is exactly that tab's page
            // class.
            var subtabs = new ContentContainer(
                new UnderlinedTabs(
                    new Tab("Users", UsersPage.BuildUrl(this.UserDirectoryId), this.GetType() == typeof(UsersPage)),
                    new Tab("Groups", GroupsPage.BuildUrl(this.UserDirectoryId), this.GetType() == typeof(GroupsPage)),
                    new Tab("Tasks", TasksPage.BuildUrl(this.UserDirectoryId), this.GetType() == typeof(TasksPage))
                )
            );

            // The derived page fills the tab container before the filter and banner are attached
            // and before the container is placed in MainContent.
            this.AddMainContent(subtabs);

            var banner = new SimpleAdministrationBanner("Security");
            // Lists every directory from the database, preselecting the one whose id equals the
            // current UserDirectoryId.
            var dirDropDown = new Select(
                DB.UserDirectories_GetDirectories().Select(
                    d => new Option(d.UserDirectory_Name, d.UserDirectory_Id.ToString(), d.UserDirectory_Id == this.UserDirectoryId)
                )
            );
            // Pairs the UserDirectoryId argument with the drop-down and the subtabs container, so
            // the same drop-down instance both filters and appears in the banner below.
            this.HeadContent.Add(new SimpleFilter(subtabs) { { "UserDirectoryId", dirDropDown } });

            this.MainContent.Add(banner, subtabs);

            banner.Banner.Controls.Add(new BannerSection("Directory:", dirDropDown));
        }
        protected Element CreateTestPrivilegesButton()
        {
            return new LeftAlignedButtonContainer(
                new Privobex.Web.Controls.ButtonLinks.OpenModalButtonLink(EffectivePrivilegesPage.BuildUrl(this.UserDirectoryId), "Test Privileges")
                {
                    Class = "button solid grey",
                }
            );
        }
        /// <summary>
        /// Its link points to the Tasks tab for the same directory, the one place where an external
        /// directory's principals can still be given permissions.
        /// </summary>
        protected InfoBox CreateDirectoryNotice(string directoryName)
        {
            return new InfoBox(
                InfoBoxType.Information,
                new P(new B(directoryName), " is the currently selected user directory. "),
                new P(
                    "Because this is an ", new I("external"), " directory, ",
                    "you won't be able to edit the users and groups using this page, but ",
                    "you can ", new A(TasksPage.BuildUrl(this.UserDirectoryId), "permit or restrict"), " users or groups in the directory ",
                    " from accessing this system."
                )
            );
        }
        protected InfoBox CreateHybridDirectoryNotice()
        {
            return new InfoBox(
                InfoBoxType.Information,
                new P(
                    "The currently selected directory is a hybrid directory, and references multiple user directories. ",
                    "To edit the users and groups in the referenced directories, select a different user directory."
                ),
                new P(
                    "Note you will still need to configure separate Tasks to permit or restrict users or groups ",
                    "in the combined directory on the Tasks tab."
                )
            );
        }
    }
}
