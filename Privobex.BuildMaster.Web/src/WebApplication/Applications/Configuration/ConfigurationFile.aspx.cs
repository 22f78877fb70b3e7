/*
 * Builds the overview page for one configuration file: its details, its instances, its last ten
 * deployments, its last ten versions, and a recipe picker. Everything is built in the Load
 * handler, which runs one stored-procedure query per section and appends rows to the matching
 * styled tables. Deactivating and reactivating happen in two static handlers that take an
 * HttpContext. Their links carry the file id, which each handler reads back from the query string,
 * checks permission against the file's own application, updates the file, and redirects through
 * GetLocalReturnUrl.
 */
using System;
using System.Linq;
using System.Web;

using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration;

using Privobex.Web.Controls;
using Privobex.Web.PageStates;

using HE = System.Web.UI.HtmlControls;
using UI = System.Web.UI;
using WC = System.Web.UI.WebControls;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ViewConfigurationFilePage = Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles.ViewConfigurationFilePage;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    /// <summary>
    /// Page for a single configuration file whose id comes from the base class's
    /// ConfigurationFileId; TasksPerformed at the bottom declares that the page needs
    /// ViewConfigurationFile.
    /// </summary>
    [Tag("configuration-files")]
    public class ConfigurationFile : HereticalConfigFilePageBase
    {
        /// <summary>
        /// The three tables are filled in order by the Load handler: details first, then
        /// deployments, then versions.
        /// </summary>
        protected BuildMasterStyledTable tblOverview;
        protected BuildMasterStyledTable tblDeploymentHistory;
        protected BuildMasterStyledTable tblFileHistory;

        /// <summary>
        /// The delete box and the reactivate box are shown as alternatives; Load sets one visible
        /// exactly when the other is hidden.
        /// </summary>
        protected InfoBox ctlDelete;
        protected HyperLinkButton lnkDelete;

        protected InfoBox phInactive;
        protected HyperLinkButton hlReActivate;

        protected HE::HtmlGenericControl ctlRecipes;

        /// <summary>
        /// Load is wired here, so all page content is built during the Load event on every request.
        /// </summary>
        public ConfigurationFile()
        {
            this.Load += new EventHandler(this.ConfigurationFile_Load);
        }

        private void ConfigurationFile_Load(object sender, EventArgs e)
        {
            // Returns two result tables: the file's own row and its instances. Rows[0] on the next
            // line assumes the file exists; an unknown id throws there before anything renders.
            var configFileData = Data.StoredProcs.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, null).ExecuteDataSet("ConfigurationFiles_Extended", "ConfigurationFileInstances_Extended");
            var configFile = configFileData.Tables["ConfigurationFiles_Extended"].Rows[0];

            // The reactivate box shows only for an inactive file when the user may modify files.
            // In every other case, including an inactive file viewed by a user without that right,
            // the delete box shows instead.
            this.phInactive.Visible = configFile["Active_Indicator"].Equals("N") && WebUserContext.Current.IsAuthorizedForTask(SecuredTasks.ModifyConfigurationFiles);

            // The reactivate and deactivate links pass the file id under "configurationFileId",
            // the same key the static handlers read back from the query string.
            this.hlReActivate.NavigateUrl = WUtil.CreateDelegateWithArgs(ReactivateConfigFile, "configurationFileId", this.ConfigurationFileId.ToString());
            this.ctlDelete.Visible = !this.phInactive.Visible;
            this.lnkDelete.NavigateUrl = WUtil.CreateDelegateWithArgs(InactivateConfigurationFile, "configurationFileId", this.ConfigurationFileId.ToString());

            // Link release page
            this.Title = string.Format("{0} Configuration File Overview - {1}", ApplicationContext.ApplicationName, configFile["FilePath_Text"]);
            // Releases are fetched only to count them. With zero rows, the Edit link below is
            // disabled and the "create a release" hint is shown instead.
            var releaseDataTable = BuildMaster.Data.StoredProcs.Releases_GetReleases(this.ApplicationId, null, null, 1).ExecuteDataTable();

            bool isActive = configFile["Active_Indicator"].ToString() == Data.Domains.YN.Yes;

            // Overview table
            this.tblOverview.AddRow()
                .AddCell("Deployable")
                    .AddCell(configFile["Deployable_Name"].ToString())
                .AddCell("Created By")
                    .AddCell(string.Format("{0} on {1}", configFile["CreatedBy_User_Name"], WUtil.FormatUtcDateTime((DateTime)configFile["CreatedOn_Date"])))
                .AddCell("Modified By")
                    .AddCell(string.Format("{0} on {1}", configFile["ModifiedBy_User_Name"], WUtil.FormatUtcDateTime((DateTime)configFile["ModifiedOn_Date"])));

            // This row's second cell starts empty, and the loop below appends the instance names
            // to the table's current contents.
            this.tblOverview.AddRow()
                .AddCell("Instances")
                    .AddCell(string.Empty);

            // Produces a comma-separated list: instances A, B, C render as "A, B, C".
            foreach (System.Data.DataRow row in configFileData.Tables["ConfigurationFileInstances_Extended"].Rows)
            {
                // A reference comparison with the first row puts the separator before every name
                // except the first.
                if (row != configFileData.Tables["ConfigurationFileInstances_Extended"].Rows[0])
                    this.tblOverview.AddContents(new UI.LiteralControl(", "));

                // Instance names are HTML-encoded because they are user data placed directly into
                // the page.
                this.tblOverview.AddContents(new HtmlEncodedLiteral(row["Instance_Name"].ToString()));
            }


            // The link text depends on the edit right, but the link is enabled only when at least
            // one release exists.
            this.tblOverview.AddRow()
                .AddCell(
                    new HyperLinkButton()
                    {
                        Text = WebUserContext.Current.IsAuthorizedForTask(SecuredTasks.EditConfigurationFiles) ? "Edit Configuration File" : "View Configuration File",
                        NavigateUrl = string.Format("EditConfigurationFile.aspx?configurationFileId={0}", configFile["ConfigurationFile_Id"]),
                        HyperLinkType = BuildMaster.Web.Controls.HyperLinkButton.HyperLinkTypes.ActionLink,
                        PopupWindowScrollBars = false,
                        AutoSizePopupToScreenWidth = true,
                        Enabled = releaseDataTable.Rows.Count > 0
                    },
                    new WC.Label()
                    {
                        Text = "&nbsp;You must <a href=\"../Releases/CreateRelease.aspx\">create a release</a> before you can edit this configuration file.",
                        Visible = releaseDataTable.Rows.Count == 0
                    }
                )
                .ColSpanLastCell(2)
                .PadLastCell();

            // Deployment history
            const int deploymentCount = 10;
            // Asks for deploymentCount + 1 = 11 rows. Only 10 are rendered, and getting the 11th
            // back is how the code knows to show the "More..." link.
            var deployDataTable = Data.StoredProcs.ConfigurationFiles_GetConfigurationFileDeployments(this.ApplicationId, this.ConfigurationFileId, null, null, deploymentCount + 1).ExecuteDataTable();

            // Math.Min keeps the loop to 10 rows even when 11 come back, and to fewer when the
            // history is short.
            for (int i = 0; i < Math.Min(deployDataTable.Rows.Count, deploymentCount); i++)
            {
                var deployment = deployDataTable.Rows[i];

                // The version link is enabled only if the user may view configuration files in
                // that deployment's own application and environment, so permission is checked row
                // by row.
                this.tblDeploymentHistory.AddRow()
                    .AddCell(
                        new PopupHyperlink()
                        {
                            Text = string.Format("{0} (v{1}, rel. {2})", 
                                deployment["Instance_Name"], 
                                deployment["Version_Number"], 
                                deployment["Release_Number"]
                            ),
                            NavigateUrl = ViewConfigurationFilePage.BuildUrl(
                                (int)deployment["ConfigurationFile_Id"],
                                (string)deployment["Instance_Name"],
                                (int)deployment["Version_Number"]
                            ),
                            Enabled = WebUserContext.CanPerformTask(
                                SecuredTasks.ViewConfigurationFile,
                                applicationId: (int)deployment["Application_Id"],
                                environmentId: (int)deployment["Environment_Id"]
                            )
                        },
                        new HtmlEncodedLiteral(
                            string.Format(
                                " to {0} ({1}) by {2} on {3}",
                                deployment["Server_Name"],
                                deployment["DeployedTo_Path"],
                                deployment["DeployedBy_User_Name"],
                                WUtil.FormatUtcDateTime((DateTime)deployment["DeployedOn_Date"])
                            )
                        )
                    );
            }

            // Zero rows gives a placeholder message. Exactly 10 rows shows all of them with no
            // "More..." link. 11 rows shows 10 plus the link to the full deployment history.
            if (deployDataTable.Rows.Count == 0)
            {
                this.tblDeploymentHistory.AddRow()
                    .AddCell(
                        new UI.LiteralControl("There is no deployment history.")
                    );
            }
            else if (deploymentCount < deployDataTable.Rows.Count)
            {
                this.tblDeploymentHistory.AddRow()
                    .AddCell(
                    new WC.HyperLink()
                    {
                        Text = "More...",
                        NavigateUrl = "DeploymentHistory.aspx?configurationFileId=" + this.ConfigurationFileId.ToString()
                    }
                );
            }

            // Deploying is offered only for active files, and then only to users with the deploy
            // right for this application.
            if (isActive)
            {
                if (WebUserContext.CanPerformTask(SecuredTasks.DeployConfigurationFile, this.ApplicationId))
                {
                    this.tblDeploymentHistory.AddRow()
                        .AddCell(
                            new HyperLinkButton()
                            {
                                Text = "Deploy Configuration File",
                                NavigateUrl = string.Format("Deploy.aspx?configurationFileId={0}", configFile["ConfigurationFile_Id"])
                            }
                        )
                        .PadLastCell();
                }
            }

            // File history
            const int changeCount = 10;

            // Same scheme as deployments: fetch changeCount + 1 = 11 versions, render at most 10,
            // and use the extra row to decide on "More...".
            var changesDataTable = Data.StoredProcs.ConfigurationFiles_GetConfigurationFileVersions(
                this.ConfigurationFileId,
                null,
                null,
                null,
                null,
                changeCount + 1
            ).ExecuteDataTable();

            for (int i = 0; i < Math.Min(changeCount, changesDataTable.Rows.Count); i++)
            {
                var change = changesDataTable.Rows[i];

                // The user name and version notes are HTML-encoded by hand because they go into a
                // LiteralControl that also carries raw markup (<br />, <em>).
                this.tblFileHistory.AddRow()
                    .AddCell(
                        new PopupHyperlink()
                        {
                            Text = string.Format(
                                "{0} (v{1}, rel. {2})",
                                change["Instance_Name"],
                                change["Version_Number"],
                                change["Release_Number"]
                            ),
                            NavigateUrl = ViewConfigurationFilePage.BuildUrl(
                                (int)change["ConfigurationFile_Id"],
                                (string)change["Instance_Name"],
                                (int)change["Version_Number"]
                            ),
                            Enabled = WebUserContext.CanPerformTask(
                                SecuredTasks.ViewConfigurationFile,
                                applicationId: (int)change["Application_Id"],
                                environmentId: (int)change["Environment_Id"]
                            )
                        }
                    )
                    .AddCell(
                        new UI.LiteralControl(string.Format(
                            "by {0} on {1}<br /><em>{2}</em>",
                            WUtil.HtmlEncode(change["CreatedBy_User_Name"]),
                            WUtil.FormatUtcDateTime((DateTime)change["CreatedOn_Date"]),
                            WUtil.HtmlEncode(change["VersionNotes_Text"])
                        ))
                    );
            }

            // The file-history messages span two columns to match the two-cell version rows above.
            if (changesDataTable.Rows.Count == 0)
            {
                this.tblFileHistory.AddRow()
                    .AddCell(
                        new UI.LiteralControl("No file history exists for this configuration file.")
                    )
                    .ColSpanLastCell(2);
            }
            else if (changeCount < changesDataTable.Rows.Count)
            {
                this.tblFileHistory.AddRow()
                    .AddCell(
                        new WC.HyperLink()
                        {
                            Text = "More...",
                            NavigateUrl = "History.aspx?configurationFileId=" + this.ConfigurationFileId.ToString()
                        }
                    )
                    .ColSpanLastCell(2);
            }

            // Recipes
            this.ctlRecipes.Controls.Add(
                new RecipePickerButton(RecipeScopes.ConfigurationFile)
                    {
                        RecipePropertyInfo = new RecipePropertyInfo()
                        {
                            ConfigurationFileId = ConfigurationFileId,
                            ApplicationId = ApplicationId
                        }
                    }
            );
        }

        /// <summary>
        /// Loads the file first so the modify right can be checked against the file's own
        /// application rather than any page context. int.Parse throws on a missing or non-numeric
        /// id, and First() throws if the file does not exist.
        /// </summary>
        private static void ReactivateConfigFile(HttpContext ctx)
        {
            var configFile = Data.StoredProcs.ConfigurationFiles_GetConfigurationFile(int.Parse(ctx.Request.QueryString["configurationFileId"]), null)
                .Execute()
                .ConfigurationFiles_Extended
                .First();

            // Throws SecurityException before any data changes, so a denied request leaves the
            // file untouched.
            if (!WebUserContext.CanPerformTask(SecuredTasks.ModifyConfigurationFiles, applicationId: configFile.Application_Id))
                throw new System.Security.SecurityException();

            Data.StoredProcs.ConfigurationFiles_ReactivateConfigurationFile(int.Parse(ctx.Request.QueryString["configurationFileId"])).ExecuteNonQuery();
            // Redirects only to a target GetLocalReturnUrl accepts, and falls back to the
            // application root otherwise.
            ctx.Response.Redirect(GetLocalReturnUrl(ctx));
        }

        /// <summary>
        /// Returns the "returnUrl" query value only if it is relative or points to http/https on
        /// this request's own host and port. Anything else, including a missing value, yields
        /// Request.ApplicationPath.
        /// </summary>
        private static string GetLocalReturnUrl(HttpContext ctx)
        {
            var url = ctx.Request.QueryString["returnUrl"];
            if (string.IsNullOrEmpty(url))
                return ctx.Request.ApplicationPath;

            // Rejects values starting with two slashes in any mix of '/' and '\\'. For example,
            // "//other/x" or "/\\other" would otherwise pass as relative yet name another host.
            if (url.Length > 1 && (url[0] == '/' || url[0] == '\\') && (url[1] == '/' || url[1] == '\\'))
                return ctx.Request.ApplicationPath;

            Uri uri;
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
                return ctx.Request.ApplicationPath;

            // Relative values such as "ConfigurationFile.aspx?configurationFileId=5" are returned
            // unchanged.
            if (!uri.IsAbsoluteUri)
                return url;

            if ((uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && string.Equals(uri.Authority, ctx.Request.Url.Authority, StringComparison.OrdinalIgnoreCase))
                return url;

            return ctx.Request.ApplicationPath;
        }

        /// <summary>
        /// Mirrors ReactivateConfigFile: it loads the file, checks the modify right for the file's
        /// application, and then sets the file's active indicator to No instead of reactivating it.
        /// </summary>
        private static void InactivateConfigurationFile(HttpContext ctx)
        {
            var configFile = Data.StoredProcs.ConfigurationFiles_GetConfigurationFile(int.Parse(ctx.Request.QueryString["configurationFileId"]), null)
                .Execute()
                .ConfigurationFiles_Extended
                .First();

            if (!WebUserContext.CanPerformTask(SecuredTasks.ModifyConfigurationFiles, applicationId: configFile.Application_Id))
                throw new System.Security.SecurityException();

            Data.StoredProcs.ConfigurationFiles_UpdateConfigurationFile(int.Parse(ctx.Request.QueryString["configurationFileId"]), global::Privobex.Data.YNIndicator.No, null, null, null).ExecuteNonQuery();
            ctx.Response.Redirect(GetLocalReturnUrl(ctx));
        }

        protected override Web.Security.SecuredTask[] TasksPerformed { get { return new SecuredTask[] { SecuredTasks.ViewConfigurationFile }; } }
    }
}
