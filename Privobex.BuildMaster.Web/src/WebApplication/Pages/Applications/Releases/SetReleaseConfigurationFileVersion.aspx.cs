/*
 * Modal page that pins a release to one version of a configuration file, or clears the pin so the
 * latest version is used. It loads the file's versions newest first into a drop-down, preselects
 * the version currently recorded for the release, and on postback saves the selected version
 * through one database call before closing the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.SDK.Extensibility.DeploySources;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.PageFree.HtmlControlTree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    /// <summary>
    /// Defines the interface for the set release configuration file version page.
    /// </summary>
    [ModalPage(MinimumWidth = 450, MinimumHeight = 300)]
    [Tag("releases")]
    [ApplicationCanonicalUrl("/releases/set-configuration-file-version")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewReleases)]
    [SecuredTaskRequired(BuildMasterSecuredTask.DeployRelease)]
    internal sealed class SetReleaseConfigurationFileVersion : ReleasePageBase
    {
        /// <summary>
        /// Identifies the configuration file; it filters the release's configuration files and is
        /// passed to the save call.
        /// </summary>
        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        public static string BuildUrl(int applicationId, string releaseNumber, int configurationFileId)
        {
            return BuildBaseUrl<SetReleaseConfigurationFileVersion>(applicationId, Arg("ReleaseNumber", releaseNumber), Arg("ConfigurationFileId", configurationFileId));
        }

        protected override void CreateChildControls()
        {
            this.Title = "Set Release " + this.ReleaseNumber + " Configuration File";

            // Each version becomes a key-value pair: the key is the version number as text and the
            // value is that number, a colon and its creation time, e.g. key "5" with display text
            // starting "5: ".
            var versions = DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, YN.Yes).ConfigurationFileVersions_Combined
                .OrderByDescending(v => v.Version_Number)
                .Select(v => new KeyValuePair<string, string>(
                    v.Version_Number.ToString(),
                    v.Version_Number.ToString() + ": " + WUtil.FormatUtcDateTime(v.Version_CreatedOn_Date, DateTimeFormat.FullDateTimeUtcLocal)
                ))
                .ToList();

            var ddlVersion = new SelectList
            {
                ID = "ddlVersion1"
            };

            // The empty-valued first item stands for no pinned version and is shown as using the
            // latest version.
            ddlVersion.Items.Add(new SelectListItem("Use latest version", string.Empty));
            ddlVersion.Items.AddRange(versions.Select(v => new SelectListItem(v.Value, v.Key)));

            // Update the dropbox to reflect what's in the db.

            var cf = DB.Releases_GetRelease(ApplicationId, this.ReleaseNumber).ReleaseConfigurationFiles.FirstOrDefault(rcf => rcf.ConfigurationFile_Id == this.ConfigurationFileId);

            // A version is preselected only when the release already references this file;
            // otherwise SelectedValue is left unset.
            if (cf != null)
                ddlVersion.SelectedValue = cf.Version_Number.ToString();

            var btnEdit = new PostBackButtonLink { InnerText = "Save " };
            btnEdit.Click += (s, e) =>
                {
                    // The selected value is parsed to an integer before saving; the display text
                    // is never sent.
                    DB.Releases_SetConfigurationFileVersion(ApplicationId, this.ReleaseNumber, this.ConfigurationFileId, ddlVersion.SelectedValue.ParseInt());
                    this.CloseModalWindow();
                };

            this.MainContent.Add(
                new SlimFormField("Configuration file version:", ddlVersion),
                new ActionButtonContainer(btnEdit, new CloseModalButtonLink())
            );
        }
    }
}
