/*
 * Modal page that collects version notes and target releases for a pending configuration file
 * version, then hands them back to the window that opened it. The constructor sets up lazy values
 * that share one database lookup, so the configuration file and its highest version number are
 * fetched at most once, whenever the application scope or CreateChildControls first asks for them.
 * CreateChildControls builds a notes box, a checklist of active releases and a list of modified
 * instances with diff links. Save closes the modal with the notes and the chosen release numbers.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration
{
    /// <summary>
    /// Modal window to write release notes for a pending configuration file version.
    /// </summary>
    [Privobex.Web.PageFree.ModalPage(Width = 640, MinimumHeight = 400)]
	[Privobex.Web.PageFree.CanonicalUrl("/applications/configuration-files/edit/save")]
	internal sealed class SaveConfigurationFilePage : BuildMasterPage, IScopedByApplication, IPrivilegesValidator
    {
        private Lazy<ConfigurationFiles_Extended> getConfigFile;
        private Lazy<int> getMaxVersion;

        public SaveConfigurationFilePage()
        {
            // Both lazy values below read from this shared lazy. ConfigurationFileId is read only
            // when one of them is first evaluated, so the property must be set before then.
            Lazy<Data.DB.Outputs.ConfigurationFiles_GetConfigurationFile> getConfigInfo = new Lazy<Data.DB.Outputs.ConfigurationFiles_GetConfigurationFile>(() => Data.DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId));
            // First() throws if the lookup returns no configuration file row.
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
            // With versions 1, 3 and 2 the result is 3. With no versions, DefaultIfEmpty(0) makes
            // it 0 instead of throwing.
            this.getMaxVersion = new Lazy<int>(() => getConfigInfo.Value.ConfigurationFileVersions_Combined.Select(v => v.Version_Number).DefaultIfEmpty(0).Max());
        }

        [Privobex.Web.HttpArgs.QueryStringArgument]
        public int ConfigurationFileId { get; set; }
        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional = true)]
        public string[] ModifiedInstances { get; set; }

        /// <summary>
        /// Reading the scope forces the shared database lookup if it has not already run.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        public static string BuildUrl(int configurationFileId, string[] modifiedInstances = null)
        {
            return BuildBaseUrl<SaveConfigurationFilePage>(Arg("ConfigurationFileId", configurationFileId), Arg("ModifiedInstances", modifiedInstances));
        }

        protected override void CreateChildControls()
        {
            var configFile = this.getConfigFile.Value;
            int maxVersion = this.getMaxVersion.Value;

            // Falls back to the file path when the file has no name.
            this.Title = "Save Changes to " + (configFile.ConfigurationFile_Name ?? configFile.FilePath_Text);

            var txtVersionNotes = new ValidatingTextBox
            {
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                Rows = 5,
                DefaultText = "none"
            };
            var ctlReleases = new System.Web.UI.WebControls.CheckBoxList();

            // Only active releases of the file's application are listed, highest sequence first.
            var releases = DB.Releases_GetReleasesSlim(configFile.Application_Id, ReleaseStatus.Active).OrderByDescending(r => r.Release_Sequence);
            foreach (var r in releases)
            {
                // Each release is loaded separately. FirstOrDefault gives 0 when the release has
                // no entry for this file, so when maxVersion is also 0 such releases start
                // checked.
                var version = DB.Releases_GetRelease(r.Application_Id, r.Release_Number).ReleaseConfigurationFiles.Where(f => f.ConfigurationFile_Id == this.ConfigurationFileId).Select(f => f.Version_Number).FirstOrDefault();
                ctlReleases.Items.Add(new System.Web.UI.WebControls.ListItem(r.Release_Name, r.Release_Number)
                {
                    Selected = version == maxVersion
                });
            }

            var btnOK = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink { InnerText = "Save" };
            btnOK.Click += (s, e) =>
            {
                // Passes the notes text and the selected release numbers joined by commas, for
                // example notes "fix" with releases 1.2 and 1.3 checked gives "fix" and "1.2,1.3".
                this.CloseModalWindowWithArgs(new ip<string, string>(txtVersionNotes.Text, string.Join(",", ctlReleases.Items.Cast<System.Web.UI.WebControls.ListItem>().Where(r => r.Selected).Select(r => r.Value))));
            };

            // A missing ModifiedInstances argument shows an empty list. Diff links are hidden when
            // maxVersion is 0. The release checklist is shown only when more than one active
            // release exists.
            this.MainContent.Add(
                new Privobex.Web.Controls.InfoBox(InfoBoxType.Information,
                    new Privobex.Web.Controls.SimpleHtml.P("The following instances have been modified:"),
                    new Privobex.Web.Controls.SimpleHtml.Ul((this.ModifiedInstances ?? new string[0]).Select(i => new Privobex.Web.Controls.SimpleHtml.Li(i + " ",
                        new PopupHyperlink
                        {
                            InnerText = "[view differences]",
                            Href = PendingDiffsPage.BuildUrl(this.ConfigurationFileId, i, maxVersion),
                            Visible = maxVersion > 0,
                            ScrollBars = true
                        }
                    )))
                ),
                new SlimFormField("Version notes:", txtVersionNotes),
                new SlimFormField("Apply to releases:", ctlReleases) { Visible = releases.Count() > 1 },
                new ActionButtonContainer(
                    btnOK,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Adds no privilege checks of its own.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
        }
	}
}
