/*
 * Shows a modal form for saving edits to a configuration file: the user enters version notes and
 * picks the active releases to apply the change to. The file record and its highest version number
 * come from one shared, deferred database lookup keyed by the query-string file id. Each release
 * is pre-checked when the version it last applied equals that highest version. Save closes the
 * modal and hands back the notes plus the comma-joined values of the checked releases.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls.Plugins;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [ModalPage(Width=640, MinimumHeight = 400)]
    [CanonicalUrl("/applications/configuration-files/edit/save")]
    internal sealed class SaveConfigurationFilePage : BuildMasterPage, ISecuredByApplication, IPrivilegesValidator
    {
        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string[] ModifiedInstances { get; set; }

        private Lazy<Data.Tables.ConfigurationFiles_Extended> getConfigFile;
        private Lazy<int> getMaxVersion;

        /// <summary>
        /// Both lazies share one deferred call, so the file and its versions are fetched once, only
        /// on first use, after the query-string properties have been bound.
        /// </summary>
        public SaveConfigurationFilePage()
        {
            var getConfigInfo = new Lazy<Data.DB.Outputs.ConfigurationFiles_GetConfigurationFile>(
                () => Data.DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId)
            );

            this.getConfigFile = new Lazy<Data.Tables.ConfigurationFiles_Extended>(
                () => getConfigInfo.Value.ConfigurationFiles_Extended.First()
            );
            // DefaultIfEmpty(0) makes a file with no versions yield 0 instead of Max throwing;
            // versions 1, 2 and 3 give 3.
            this.getMaxVersion = new Lazy<int>(
                () => getConfigInfo.Value.ConfigurationFileVersions_Combined.Select(v => v.Version_Number).DefaultIfEmpty(0).Max()
            );
        }

        /// <summary>
        /// Security checks resolve the owning application from the loaded file; First throws if the
        /// id matches no file.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        public static string BuildUrl(int configurationFileId, string[] modifiedInstances = null)
        {
            return BuildBaseUrl<SaveConfigurationFilePage>(
                Arg("ConfigurationFileId", configurationFileId),
                Arg("ModifiedInstances", modifiedInstances)
            );
        }

        protected override void CreateChildControls()
        {
            var configFile = this.getConfigFile.Value;
            int maxVersion = this.getMaxVersion.Value;

            this.Title = "Save Changes to " + (configFile.ConfigurationFile_Name ?? configFile.FilePath_Text);

            var txtVersionNotes = new ValidatingTextBox
            {
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                Rows = 5,
                DefaultText = "none"
            };
            var ctlReleases = new System.Web.UI.WebControls.CheckBoxList();
            // Releases are listed newest sequence first; each needs a separate full release lookup
            // to find the version of this file it applied.
            var releases = DB.Releases_GetReleasesSlim(configFile.Application_Id, ReleaseStatus.Active);
            foreach (var release in from r in releases orderby r.Release_Sequence descending select r)
            {
                // A release with no entry for this file, or an entry without a version, counts as
                // 0.
                int lastApplied = DB.Releases_GetRelease(release.Application_Id, release.Release_Number).ReleaseConfigurationFiles
                    .Where(f => f.ConfigurationFile_Id == this.ConfigurationFileId)
                    .Select(f => f.Version_Number ?? 0)
                    .FirstOrDefault();

                // The item value is the release number. With maxVersion 3, a release that applied
                // version 3 starts checked and one that applied version 2 does not; when there are
                // no versions, releases without an entry are checked.
                ctlReleases.Items.Add(new System.Web.UI.WebControls.ListItem(release.Release_Name, release.Release_Number)
                {
                    Selected = (lastApplied == maxVersion)
                });
            }
            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };
            btnSave.Click += (s, e) =>
            {
                // The selected item values are joined with commas, for example "1.2,1.3"; with
                // none checked the string is empty.
                this.CloseModalWindowWithArgs(new
                {
                    VersionNotes = txtVersionNotes.Text,
                    ReleaseIds = string.Join(",", ctlReleases.Items.Cast<System.Web.UI.WebControls.ListItem>().Where(r => r.Selected).Select(r => r.Value))
                });
            };

            // Each modified instance gets a diff link against the latest version, hidden when no
            // version exists yet; the release picker is shown only when there is more than one
            // active release.
            this.MainContent.Add(
                new InfoBox(
                    new P("The following instances have been modified:"),
                    new Ul(
                        (this.ModifiedInstances ?? new string[0]).Select(i => new Li(
                            (i + " "),
                            new PopupHyperlink()
                            {
                                InnerText = "[view differences]",
                                Href = PendingDiffsPage.BuildUrl(this.ConfigurationFileId, i, maxVersion),
                                Visible = maxVersion > 0,
                                ScrollBars = true
                            })
                        )
                    )
                ),
                new SlimFormField("Version notes:", txtVersionNotes),
                new SlimFormField("Apply to releases:", ctlReleases)
                {
                    Visible = releases.Count() > 1
                },
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {
        }
    }
}
