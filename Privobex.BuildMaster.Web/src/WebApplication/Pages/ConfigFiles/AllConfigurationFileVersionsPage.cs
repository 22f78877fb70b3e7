/*
 * Renders a table of one configuration file's versions, newest first, with filters for how many
 * rows to show and which instance a version modified. CreateChildControls loads the file, builds
 * the two drop-downs and asks GetVersions for the table. The same drop-down objects are given both
 * to a SimpleFilter in the head and to the navigation banner. GetVersions reloads the file, checks
 * permission, joins each version to its modified instances, then filters and trims the rows.
 * CreatePopupHyperlink turns each modified instance into a link for that version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [ApplicationCanonicalUrl("/configuration-files/all-versions")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageConfigurationFile)]
    internal sealed class AllConfigurationFileVersionsPage : ApplicationPageBase
    {
        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string InstanceName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }

        /// <summary>
        /// Count is not passed, so a link built here shows the default of 25 rows.
        /// </summary>
        public static string BuildUrl(int applicationId, int configurationFileId, string instanceName = null) => BuildBaseUrl<AllConfigurationFileVersionsPage>(applicationId, Arg("ConfigurationFileId", configurationFileId), Arg("InstanceName", instanceName));

        protected override void CreateChildControls()
        {
            var configFileInfo = DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, Privobex.Data.YNIndicator.Yes);
            // First() throws if the lookup returns no file row.
            var configFile = configFileInfo.ConfigurationFiles_Extended.First();

            this.Title = (configFile.ConfigurationFile_Name ?? configFile.FilePath_Text) + " Versions";

            var ddlCount = new Select(from n in new[] { 25, 50, 100, 250, 500, 1000 } select new Option(n.ToString()), new Option("all", "all"));
            // The "any" option has an empty value, which GetVersions treats as no instance filter.
            // Active instances come first, then by display sequence and name, and names differing
            // only by case appear once.
            var instance = new Select(
                new Option("any", ""),
                from n in configFileInfo.ConfigurationFileInstances_Extended
                                        .OrderByDescending(i => i.Active_Indicator)
                                        .ThenBy(i => i.Display_Sequence)
                                        .ThenBy(i => i.Instance_Name)
                                        .Select(i => i.Instance_Name)
                                        .Distinct(StringComparer.OrdinalIgnoreCase)
                select new Option(n)
            );

            // "all" becomes a null count, meaning no limit. Otherwise a null parse result, as when
            // Count is absent, falls back to 25, so Count="100" gives 100.
            var versions = GetVersions(this.ConfigurationFileId, this.InstanceName, Count == "all" ? null : (AH.ParseInt(this.Count) ?? 25));

            // The keys match the query-string argument names read by this page.
            this.HeadContent.Add(
                new SimpleFilter(versions) { 
                    { "Count", ddlCount },
                    { "InstanceName", instance }
                }
            );

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title,
                    new BannerSection("Count:", ddlCount),
                    new BannerSection("Modified instance:", instance))
                {
                    { "Configuration Files", Applications.Configuration.ConfigurationFileOverviewPage.BuildUrl(this.ApplicationId) }
                },
                new ContentContainer(versions)
            );
        }

        /// <summary>
        /// Builds the versions table; the permission check runs here against the file's own
        /// application, not the page's ApplicationId.
        /// </summary>
        private static StyledTable GetVersions(int configurationFileId, string instanceName = null, int? count = null)
        {
            // refresh the config file info
            var configFileInfo = DB.ConfigurationFiles_GetConfigurationFile(configurationFileId, Privobex.Data.YNIndicator.Yes);
            var configFile = configFileInfo.ConfigurationFiles_Extended.First();

            // permissions
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageConfigurationFile, applicationId: configFile.Application_Id))
                throw new SecurityException();

            var t = new StyledTable(
                new StyledTableHeaderRow("Version", "Modified Instances", "Notes", "Deployed By", "Date")
            )
            {
                ID = "tblVersions"
            };

            // The group join keeps versions that modified no instance, with an empty group. Such
            // versions pass only when no instance filter is set. The instance match ignores case.
            var versions =
                from v in configFileInfo.ConfigurationFileVersions_Combined
                join m in configFileInfo.ConfigurationFileVersions_ModifiedInstances on v.Version_Number equals m.Version_Number into mj
                let modifiedInstances = mj
                orderby v.Version_Number descending
                let sortedInstances = modifiedInstances.Select(i => i.Instance_Name).OrderBy(i => i).ToList()
                where string.IsNullOrEmpty(instanceName) || sortedInstances.Contains(instanceName, StringComparer.OrdinalIgnoreCase)
                select new VersionInfo() { 
                    Number = v.Version_Number,
                    Instances = sortedInstances.Join(
                        configFileInfo.ConfigurationFileInstances_Extended,
                        n => n,
                        i => i.Instance_Name,
                        (n, i) => i,
                        StringComparer.OrdinalIgnoreCase),
                    Notes = v.VersionNotes_Text,
                    UserName = v.Version_CreatedBy_User_Name,
                    Date = v.Version_CreatedOn_Date
                };

            // Take runs after the instance filter, so a count of 25 with an instance chosen gives
            // up to 25 versions that modified that instance. The query is deferred and runs in the
            // loop below.
            if (count != null)
                versions = versions.Take(count.Value);

            foreach (var version in versions)
            {
                // Links the user may not view are removed before the ", " separators are added.
                var links = version.Instances.Select(i => CreatePopupHyperlink(i, version)).Where(h => h.Visible).Interleave(() => new LiteralControl(", ")).ToArray();
                // Shows "(none)" when the version has no modified instances or none the user may
                // view.
                object instancesContent = links.Length == 0 ? (object)new I("(none)") : links;

                t.Rows.Add(
                    new StyledTableRow(
                        version.Number,
                        new StyledTableCell(instancesContent),
                        AH.CoalesceString(version.Notes, "-"),
                        version.UserName,
                        WUtil.FormatUtcDateTime(version.Date)
                    )
                );
            }

            // Only the header row is present, so no version matched.
            if (t.Rows.Count == 1)
            {
                t.Rows.Add(
                    new StyledTableRow(new StyledTableCell("There are no versions to display.") { ColumnSpan = 5 })
                );
            }

            return t;
        }

        private static PopupHyperlink CreatePopupHyperlink(ConfigurationFileInstances_Extended i, VersionInfo version)
        {
            // Version 1 has no predecessor and links to a plain view; version 3 links to a
            // comparison of version 2 with version 3 for the same instance.
            return new PopupHyperlink
            {
                InnerText = i.Instance_Name,
                Href = version.Number > 1
                    ? CompareConfigurationFileVersionsPage.BuildUrl(i.ConfigurationFile_Id, i.Instance_Name, version.Number - 1, i.Instance_Name, version.Number)
                    : ViewConfigurationFilePage.BuildUrl(i.ConfigurationFile_Id, i.Instance_Name, version.Number),
                Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewConfigurationFile, applicationId: i.Application_Id, environmentId: i.Environment_Id)
            };
        }

        /// <summary>
        /// One projected row of the versions query.
        /// </summary>
        private sealed class VersionInfo
        {
            public int Number { get; set; }
            /// <summary>
            /// Left as the deferred join result, so it is enumerated when links are built.
            /// </summary>
            public IEnumerable<ConfigurationFileInstances_Extended> Instances { get; set; }
            public string Notes { get; set; }
            public string UserName { get; set; }
            public DateTime? Date { get; set; }
        }
    }
}
