/*
 * Builds a modal page where the signed-in user picks favorite applications and a time zone, both
 * read from and written back to UserConfig. Application names are mapped to ids through one
 * dictionary, which the save handler reuses to turn the selected tags back into ids. Time zones
 * are matched by display name against the system list. Saving stores both values and closes the
 * modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Users;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.UserDirectories;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Users
{
    [CanonicalUrl("/users/preferences")]
    [PageTitle("User Preferences")]
    [ModalPage]
    internal sealed class UserPreferencesPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<UserPreferencesPage>();

        protected override void CreateChildControls()
        {
            // Keyed by name because the tag box works with names; two applications sharing a name
            // would make ToDictionary throw.
            var apps = DB.Applications_SearchApplications()
                .ToDictionary(a => a.Application_Name, a => a.Application_Id);

            var selectedAppIds = UserConfig.FavoriteApplicationIds.ToHashSet();

            var txtApps = new TagTextBox(
                availableTags: apps.Keys,
                selectedTags: apps.Where(p => selectedAppIds.Contains(p.Value)).Select(p => p.Key)
            );


            // Shows the stored zone's display name, with the server's local zone as the default
            // text.
            var txtTimeZone = new ValidatingTextBox
            {
                AutoCompleteValues = TimeZoneInfo.GetSystemTimeZones().Select(t => t.DisplayName),
                DefaultText = TimeZoneInfo.Local.DisplayName,
                Text = UserConfig.TimeZone?.DisplayName
            };

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };
            btnSave.Click += (s, e) =>
            {
                // A tag with no matching name yields 0 from GetValueOrDefault and is filtered out,
                // so an unknown tag like "Foo" is dropped rather than saved as id 0.
                UserConfig.FavoriteApplicationIds = txtApps.SelectedTags.Select(t => apps.GetValueOrDefault(t)).Where(i => i > 0);
                // Requires an exact display-name match after trimming; any other text stores null.
                UserConfig.TimeZone = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(t => t.DisplayName == txtTimeZone.Text.Trim());

                this.CloseModalWindow();
            };


            this.MainContent.Add(
                new InfoBox(InfoBoxType.Information, new P("The settings on this page only apply to the currently logged-in user account, i.e. ", new B(((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name), ".")),
                new SlimFormField("Favorite applications:", txtApps)
                {
                    HelpText = "Favorite applications will appear first in the application navigation dropdown."
                },
                new SlimFormField("Timezone:", txtTimeZone),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
