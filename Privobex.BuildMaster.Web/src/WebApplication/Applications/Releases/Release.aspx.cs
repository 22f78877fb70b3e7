/*
 * Builds the detail page for one release of the current application, which the application and the
 * releaseNumber query value pick out. On Load it reads the release row, its deployables and its
 * pinned configuration-file versions with one stored-procedure call, then fills the server-side
 * tables and containers in order: the details, the promotion timeline, configuration files, the
 * five most recent builds, release notes, issues, change controls with their per-environment
 * progress, database change scripts, and the cancel or restore boxes. Visibility and links depend
 * on the release status (Active, Deployed or Cancelled) and on the current user's secured tasks.
 * PartialRender re-renders only the release-notes gadget on request. A static handler deletes a
 * release note and then redirects.
 */
using System;
using System.Data;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Extensibility.Gadgets.Release;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.Promotions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeControls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Extended;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using VariableOverview = Privobex.BuildMaster.Web.Controls.VariableOverview;
using Privobex.BuildMaster;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases
{
    using Security = Privobex.BuildMaster.Web.Security;

    /// <summary>
    /// The attributes tag the page and file it under the Builds category of the application
    /// navigation.
    /// </summary>
    [Tag("releases")]
    [Pages.ApplicationNavigationCategory(WebApplication.Controls.CoreLayout.PrimaryApplicationNavigationCategory.Builds)]
    public class Release : HereticalPageBase
    {
        /// <summary>
        /// Set once in Release_Load. It holds the first row of the Releases_Extended result, and
        /// every later step reads status, names and dates from it.
        /// </summary>
        private DataRow release;
        /// <summary>
        /// The Deployables_Extended table from the same call. It feeds the deployables list in the
        /// details table.
        /// </summary>
        private DataTable releaseDeployables;
        /// <summary>
        /// Loaded in Release_Load for the current application.
        /// </summary>
        private DataTable importedDeployables;

        /// <summary>
        /// These fields bind to server controls declared in the page markup. Release_Load adds
        /// rows, cells and child controls to them and never creates them itself.
        /// </summary>
        protected Breadcrumb ctlBreadcrumb;
        protected BuildMasterStyledTable tblReleaseDetails;
        protected BuildMasterStyledTable tblPromotionStatus;
        protected BuildMasterStyledTable tblConfigFiles;
        protected BuildMasterStyledTable tblChangeControls;
        protected BuildMasterStyledTable tblRecentBuilds;
        protected HtmlGenericControl ctlReleaseNotesContainer;
        protected HtmlGenericControl ctlIssuesContainer;
        protected BuildMasterStyledTable tblChangeScripts;
        protected Privobex.BuildMaster.Web.Controls.InfoBox ctlCancelBox;
        protected Privobex.BuildMaster.Web.Controls.InfoBox ctlUncancelBox;
        protected HtmlGenericControl ctlRecipes;

        /// <summary>
        /// The release is identified only by this raw query value. Every stored-procedure call and
        /// every URL built here passes it unchanged.
        /// </summary>
        private string ReleaseNumber => this.Request.QueryString["releaseNumber"];
        /// <summary>
        /// True whenever the ajax query value is present and not empty.
        /// </summary>
        private bool Ajax => !string.IsNullOrEmpty(this.Request.QueryString["ajax"]);

        /// <summary>
        /// All page building happens in the Load handler, so the markup controls already exist when
        /// it runs.
        /// </summary>
        public Release()
        {
            this.Load += this.Release_Load;
        }

        /// <summary>
        /// The page demands only View_Release. Other tasks are checked one by one further down to
        /// decide which links and buttons to show.
        /// </summary>
        protected override SecuredTask[] TasksPerformed => new[] { SecuredTask.View_Release };

        /// <summary>
        /// Builds the whole page in one pass. The release row must be loaded first, because almost
        /// every later block reads its status, id or name. Each section issues its own
        /// stored-procedure call.
        /// </summary>
        private void Release_Load(object sender, EventArgs e)
        {
            // One call returns three named result sets: the release, its deployables and its
            // configuration-file assignments. Later code looks them up by these names.
            var procResult = StoredProcs.Releases_GetRelease(this.ApplicationId, this.ReleaseNumber)
                .ExecuteDataSet("Releases_Extended", "Deployables_Extended", "ReleaseConfigurationFiles");

            // The row stays null when the table is missing or has no rows, and the null check
            // below turns both cases into one exception.
            this.release = procResult.Tables["Releases_Extended"] == null
                ? null
                : (procResult.Tables["Releases_Extended"].Rows.Count == 0 ? null : procResult.Tables["Releases_Extended"].Rows[0]);

            this.releaseDeployables = procResult.Tables["Deployables_Extended"];

            this.importedDeployables = StoredProcs.Applications_GetImportedDeployables(ApplicationContext.ApplicationId).ExecuteDataTable();

            // Converted to strongly typed rows so the configuration-file section can join them by
            // ConfigurationFile_Id.
            var configFiles = procResult.Tables["ReleaseConfigurationFiles"].AsStrongTyped<ReleaseConfigurationFiles>().ToList();

            if (this.release == null)
            {
                // An unknown release number stops the request here, before any control is filled.
                throw new InvalidOperationException("Release not found");
            }

            // The page title joins the application name and release name with a space, for example
            // "Web 1.2".
            this.Title = string.Format("{0} {1}", this.release["Application_Name"], this.release["Release_Name"]);

            // The creator's name and the formatted UTC date are encoded together by the literal,
            // so user text is never emitted raw.
            this.tblReleaseDetails.AddRow().AddCell("Created by").AddCell(
                    new HtmlEncodedLiteral(string.Format("{0} on {1}", this.release["CreatedBy_User_Name"], WUtil.FormatUtcDateTime((DateTime?)this.release["CreatedOn_Date"]))));
            // The name is HTML-encoded before it goes into a raw LiteralControl, because the
            // fallback text carries markup that must not be encoded.
            this.tblReleaseDetails.AddRow().AddCell("Release Name").AddCell(new LiteralControl(Util.CoalesceStr(HttpUtility.HtmlEncode(this.release["Release_Name"].ToString()), "<em>Not named</em>")));
            // Target_Date is formatted as a short date. A null date formats to an empty string, so
            // the fallback text takes its place.
            this.tblReleaseDetails.AddRow().AddCell("Target Date").AddCell(new LiteralControl(Util.CoalesceStr(string.Format("{0:d}", this.release["Target_Date"]), "<em>Not set</em>")));

            // The status cell holds an icon, the status name and, for cancelled releases only, who
            // cancelled the release, when, and the encoded reason. The Decode arguments pair
            // Active with pending, Deployed with success and Cancelled with failed, and fall back
            // to not-applicable.
            this.tblReleaseDetails.AddRow().AddCell("Status").AddCell(
                new StatusImg { Status = Util.Decode<StatusType, object>(this.release["ReleaseStatus_Name"],
                    Domains.ReleaseStatus.Active, StatusType.Pending,
                    Domains.ReleaseStatus.Deployed, StatusType.Success,
                    Domains.ReleaseStatus.Cancelled, StatusType.Failed,
                    StatusType.NotApplicable) },
                new LiteralControl(" " + this.release["ReleaseStatus_Name"].ToString()),
                new LiteralControl
                {
                    Visible = this.release["ReleaseStatus_Name"].Equals(Domains.ReleaseStatus.Cancelled),
                    Text = string.Format(" by {0} on {1}<br /><em>{2}</em>", HttpUtility.HtmlEncode(this.release["CancelledBy_User_Name"].ToString()), WUtil.FormatUtcDateTime(this.release["CancelledOn_Date"] as DateTime?), HttpUtility.HtmlEncode(this.release["CancelledReason_Text"].ToString()))
                }
            );

            // The variable list is always read-only here. The add icon is hidden unless the
            // release is Active, since only active releases accept new values.
            var ctlVariables = new VariableOverview
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumber = this.ReleaseNumber,
                ReadOnly = true,
                HideAddIcon = !Domains.ReleaseStatus.Active.Equals(this.release["ReleaseStatus_Name"])
            };

            // The button opens the set-values page in a modal scoped to this release alone, and
            // passes null for the other scope arguments.
            var btnSetVariables = new OpenModalButtonLink
            {
                InnerText = "Set Variable Values",
                Href = SetVariableValuesPage.BuildUrl(this.ApplicationId, null, null, null, null, this.ReleaseNumber)
            };
            // Refreshing on close reloads the page so the read-only list shows the values just
            // saved.
            btnSetVariables.RefreshOnClose = true;
            // Visibility is decided at PreRender instead of at construction. By then the variable
            // overview has joined the page and gone through its own lifecycle, so HasVariables can
            // be read. The button shows only for an Active release that has variables.
            btnSetVariables.PreRender += (_s, _e) =>
            {
                btnSetVariables.Visible = ctlVariables.HasVariables && this.release["ReleaseStatus_Name"].ToString() == Domains.ReleaseStatus.Active;
            };

            this.tblReleaseDetails.AddRow().AddCell("Variables").AddCell(
                ctlVariables,
                new Div { Style = "margin-top: 10px; margin-bottom: 10px;", Controls = { btnSetVariables } }
            );

            this.tblReleaseDetails.AddRow().AddCell("Workflow").AddCell(this.release["Workflow_Name"].ToString());

            // The deployables row appears only when the application has more than one deployable.
            // With a single one, listing it would add nothing.
            if (WUtil.Applications.HasMoreThan1Deployable(this.ApplicationId))
            {
                // The second cell starts empty. Each deployable in the loop below is appended to
                // it, followed by a line break.
                this.tblReleaseDetails.AddRow().AddCell(new LiteralControl("Deployables")).AddCell(new LiteralControl());

                foreach (DataRow row in this.releaseDeployables.Rows)
                {
                    // A deployable imported from another application carries a referenced
                    // application id. FormatDeployableName turns that into links to the source
                    // application and release.
                    this.tblReleaseDetails.AddContents(
                        this.FormatDeployableName((string)row["Deployable_Name"], row["Referenced_Release_Number"] as string, row["Referenced_Application_Name"] as string, row["Referenced_Application_Id"] as int?, row["Referenced_Release_Name"] as string),
                        new LiteralControl("<br />")
                    );
                }
            }

            // Edit Details shows only while the release is Active and the user holds
            // Manage_Release. It spans both columns of the details table.
            if (this.release["ReleaseStatus_Name"].Equals(Domains.ReleaseStatus.Active) && WebUserContext.Current.IsAuthorizedForTask(SecuredTask.Manage_Release))
            {
                this.tblReleaseDetails.AddRow().AddCell(new OpenModalButtonLink { 
                    InnerText = "Edit Details",
                    Href = CreateOrEditReleasePage.BuildUrl(this.ApplicationId, this.ReleaseNumber)
                }).PadLastCell().ColSpanLastCell(2);
            }

            {
                // The timeline has one item for each environment the release must be promoted
                // through, in the order the procedure returns them.
                var timeline = new Timeline2();

                foreach (DataRow row in StoredProcs.Releases_GetRequiredPromotions(this.ApplicationId, this.ReleaseNumber).ExecuteDataTable().Rows)
                {
                    // The promotion status name drives the colour and icon of the timeline item
                    // through the Decode below.
                    string PromotionStatus_Name = row["PromotionStatus_Name"].ToString();

                    // A null Build_Number means nothing has reached this environment yet. In that
                    // case the date and the build link are both hidden.
                    timeline.Controls.Add(new TimelineItem2(
                        new Span
                        {
                            InnerText = WUtil.FormatUtcDateTime(row["Promoted_Date"] as DateTime?),
                            Visible = !Convert.IsDBNull(row["Build_Number"])
                        },
                        new Div(
                            new A
                            {
                                Visible = !Convert.IsDBNull(row["Build_Number"]),
                                InnerText = string.Format("Build {0}", row["Build_Number"]),
                                Href = Convert.IsDBNull(row["Release_Number"]) || !WebUserContext.CanPerformTask(SecuredTask.View_Build, null, this.ApplicationId, null, null) ? string.Empty : string.Format("../Builds/Build.aspx?releaseNumber={0}&buildNumber={1}", row["Release_Number"], row["Build_Number"])
                            }
                        )
                    )
                    {
                        // The Decode pairs Completed with success, Failed with failed, Executing
                        // with loading and AwaitingExecution with pending. Any other status falls
                        // back to not-applicable.
                        Title = row["Environment_Name"].ToString(),
                        Status = Util.Decode<StatusType>(PromotionStatus_Name,
                            Domains.PromotionStatus.Completed, StatusType.Success,
                            Domains.PromotionStatus.Failed, StatusType.Failed,
                            Domains.PromotionStatus.Executing, StatusType.Loading,
                            Domains.PromotionStatus.AwaitingExecution, StatusType.Pending,
                            StatusType.NotApplicable
                        ),
                        OpenModal = true,
                        Href = Convert.IsDBNull(row["Promotion_Id"]) ? null : PromotionDetailsPage.BuildUrl((int)row["Promotion_Id"]),

                        Enabled = !Convert.IsDBNull(row["Build_Number"]) && WebUserContext.Current.IsAuthorizedForTask(SecuredTask.Promote_Build, (int)row["Environment_Id"])
                    });
                }

                this.tblPromotionStatus.AddRow().AddCell(timeline);

                {
                    // This is a left outer join. Every configuration file of the application
                    // appears once, paired with the release's pinned version row, or with null
                    // when the release has pinned none.
                    var results = from c in StoredProcs.ConfigurationFiles_GetConfigurationFiles(this.ApplicationId).Execute().ConfigurationFiles_Extended
                                  join rc in configFiles on c.ConfigurationFile_Id equals rc.ConfigurationFile_Id into rcGroup
                                  select new { ConfigFile = c, ReleaseConfigFile = rcGroup.FirstOrDefault() };

                    // The header row has an empty third cell, which is the column that holds the
                    // Set Version button.
                    this.tblConfigFiles.AddRow().AddCell(new B("Instance Name")).AddCell(new B("Version")).AddCell();

                    foreach (var result in results)
                    {
                        // A named file shows its name with the file path in italics and brackets.
                        // An unnamed file shows only its path.
                        if (!string.IsNullOrEmpty(result.ConfigFile.ConfigurationFile_Name))
                        {
                            this.tblConfigFiles.AddRow().AddCell(
                                new Span(result.ConfigFile.ConfigurationFile_Name),
                                new LiteralControl(" ("),
                                new I(result.ConfigFile.FilePath_Text),
                                new LiteralControl(")")
                            );
                        }
                        else
                        {
                            this.tblConfigFiles.AddRow().AddCell(result.ConfigFile.FilePath_Text);
                        }

                        // A file with no versions gets one message cell spanning the version and
                        // action columns. It offers no Set Version button, because there is
                        // nothing to pick.
                        if (result.ConfigFile.LatestVersion_Version_Number == null)
                        {
                            this.tblConfigFiles.AddCell("No versions created for this configuration file.").ColSpanLastCell(2);
                        }
                        else
                        {
                            // A missing pinned row means the release follows the newest version,
                            // so the latest version number is shown with a "(latest)" marker.
                            if (result.ReleaseConfigFile == null)
                            {
                                this.tblConfigFiles.AddCell(
                                    new Span(result.ConfigFile.LatestVersion_Version_Number),
                                    new I(" (latest)")
                                );
                            }
                            else
                            {
                                this.tblConfigFiles.AddCell(result.ReleaseConfigFile.Version_Number.ToString());
                            }

                            // Both Manage_Release and Manage_ConfigurationFiles are needed. All(t
                            // => t) joins the per-task results with AND, so one missing task hides
                            // the button.
                            this.tblConfigFiles.AddCell(new[] {
                                new ActionButtonContainer(new OpenModalButtonLink
                                {
                                    InnerText = "Set Version",
                                    Href = Pages.Releases.SetReleaseConfigurationFileVersion.BuildUrl((int)this.release["Release_Id"], result.ConfigFile.ConfigurationFile_Id),
                                    Visible = WebUserContext.CanPerformTasks(new[] {
                                        SecuredTask.Manage_Release,
                                        SecuredTask.Manage_ConfigurationFiles
                                    }).All(t => t)
                                })
                            });
                        }
                    }

                    // Hides the table, header included, when the application has no configuration
                    // files at all.
                    if (!results.Any())
                    {
                        this.tblConfigFiles.Visible = false;
                    }
                }

                // MANAGE RECENT BUILDS
                foreach (DataRow row in StoredProcs.Builds_GetBuilds(this.ApplicationId, this.ReleaseNumber, null, 5).ExecuteDataTable().Rows)
                {
                    // This status name is copied so the warning case below can replace it without
                    // changing the data row.
                    string ExecutionStatus_Name = row["Current_ExecutionStatus_Name"].ToString();
                    // A Normal execution that logged warnings is relabelled. The Decode further
                    // down maps this made-up label to the warning icon, so Normal with indicator Y
                    // ends up showing a warning, not success.
                    if (ExecutionStatus_Name.Equals(Domains.ExecutionStatus.Normal) && row["CurrentExecution_WarningLogEntry_Indicator"].Equals(Domains.YN.Yes))
                    {
                        ExecutionStatus_Name = "Succeeded (with warnings)";
                    }

                    // First cell: a build-status icon followed by a build link that is shown only
                    // to users with View_Build.
                    this.tblRecentBuilds.AddRow().AddCell(
                        new StatusImg { Status = Util.Decode<StatusType>(row["BuildStatus_Name"],
                            Domains.BuildStatus.Active, StatusType.Pending,
                            Domains.BuildStatus.Deployed, StatusType.Success,
                            Domains.BuildStatus.Rejected, StatusType.Failed,
                            StatusType.NotApplicable) },
                        new LiteralControl(" "),
                        new SecuredLink
                        {
                            Text = string.Format("Build {0}", row["Build_Number"]),
                            NavigateUrl = string.Format("../Builds/Build.aspx?releaseNumber={0}&buildNumber={1}", row["Release_Number"], row["Build_Number"]),
                            Tasks = new[] { SecuredTask.View_Build }
                        }
                    );

                    // Second cell: the build's current environment links to its latest promotion,
                    // or "Not Promoted" shows instead. Coalescing the environment id to 0 avoids
                    // casting DBNull when the link is hidden.
                    this.tblRecentBuilds.AddCell(
                        new SecuredModalHyperLink
                        {
                            InnerText = row["Current_Environment_Name"].ToString(),
                            Href = Convert.IsDBNull(row["Latest_Promotion_Id"]) ? null : PromotionDetailsPage.BuildUrl((int)row["Latest_Promotion_Id"]),
                            Tasks = new[] { (Privobex.Security.BuildMasterSecuredTask)SecuredTask.View_Build },
                            EnvironmentId = (int)(Util.Coalesce(row["Current_Environment_Id"], 0)),
                            Visible = !Convert.IsDBNull(row["Current_Environment_Id"])
                        },
                        new LiteralControl
                        {
                            Text = "<em>Not Promoted</em>",
                            Visible = Convert.IsDBNull(row["Current_Environment_Id"])
                        }
                    );

                    // Third cell: the last execution's state. The Decode mixes execution-status
                    // and run-state values, so the Executing and Pending run states also get their
                    // own icons.
                    this.tblRecentBuilds.AddCell(
                        new LiteralControl("Last Executed: "),
                        new StatusImg
                        {
                            Status = Util.Decode<StatusType>(ExecutionStatus_Name,
                                Domains.ExecutionStatus.Warning, StatusType.Warning,
                                Domains.ExecutionRunState.Executing, StatusType.Loading,
                                Domains.ExecutionStatus.Error, StatusType.Failed,
                                Domains.ExecutionRunState.Pending, StatusType.Pending,
                                Domains.ExecutionStatus.Normal, StatusType.Success,
                                "Succeeded (with warnings)", StatusType.Warning,
                                StatusType.NotApplicable)
                        },
                        new LiteralControl(" "),
                        new LiteralControl
                        {
                            Text = "<em>Not Executed</em>",
                            Visible = Convert.IsDBNull(row["Current_Execution_Id"])
                        },
                        new SecuredLink
                        {
                            Text = WUtil.FormatUtcDateTime(row["Current_ExecutionStart_Date"] as DateTime?),
                            NavigateUrl = Pages.Executions.ExecutionDetailsPage.BuildUrl(Util.Int.ParseZ(row["Current_Execution_Id"].ToString()), null),
                            Tasks = new[] { SecuredTask.View_Execution },
                            EnvironmentId = (int)(Privobex.BuildMaster.Util.Coalesce(row["Current_Environment_Id"], 0)),
                            Visible = !Convert.IsDBNull(row["Current_Execution_Id"])
                        }
                    );
                }

                // A footer row is added only for counts outside 2 to 4. For a count of 0 it shows
                // the empty message. For a count of 7 it shows "View All 7 Builds", since the link
                // needs more than five builds.
                var releaseBuildsCount = (int)release["Builds_Count"];
                if (releaseBuildsCount < 2 || releaseBuildsCount > 4)
                {
                    this.tblRecentBuilds.AddRow();

                    this.tblRecentBuilds.AddCell(
                        new LiteralControl
                        {
                            Text = "There are no builds for this release",
                            Visible = (int)release["Builds_Count"] == 0
                        },
                        new SecuredLink
                        {
                            Text = string.Format("View All {0} Builds", release["Builds_Count"]),
                            NavigateUrl = Pages.Builds.ListBuildsPage.BuildUrl(this.ApplicationId),
                            Tasks = new[] { SecuredTask.View_History },
                            Visible = (int)release["Builds_Count"] > 5
                        }
                     );

                    // Spans the three columns used by the build rows above.
                    this.tblRecentBuilds.LastCell.ColumnSpan = 3;
                }

                // The full-size release-notes gadget is built for this application and release.
                // PartialRender builds the same control so the notes can be refreshed on their
                // own.
                this.ctlReleaseNotesContainer.Controls.Add(
                    new ReleaseNotesGadget().CreateFullSizeGadgetControl(new GadgetContext(this.ApplicationId, this.ReleaseNumber))
                );

                // The issue summary is added only when the application has an issue-tracking
                // provider set.
                if (!Convert.IsDBNull(ApplicationContext.ApplicationRow["IssueTracking_Provider_Id"]))
                {
                    this.ctlIssuesContainer.Controls.Add(new IssueSummary2(this.ApplicationId, this.ReleaseNumber));
                }

                // Named arguments pick the release's change controls. Each one becomes a name row
                // followed by a row that nests its per-environment progress.
                var targetProcedure = StoredProcs.ChangeControls_GetChangeControls(
                    applicationId: this.ApplicationId,
                    releaseNumber: this.ReleaseNumber,
                    finishedOnlyIndicator: Domains.YN.No);

                var procedureResult = targetProcedure.ExecuteDataSet("ChangeControls");
                foreach (DataRow row in procedureResult.Tables["ChangeControls"].Rows)
                {
                    // The first row links to the change control. The AddRow that follows opens the
                    // row that receives the nested performance table.
                    this.tblChangeControls.AddRow().AddCell(
                        new System.Web.UI.WebControls.HyperLink
                        {
                            NavigateUrl = string.Format("~/Applications/{0}/ChangeControls/ChangeControl.aspx?changeControlId={1}", ApplicationContext.ApplicationId, row["ChangeControl_Id"]),
                            Text = (string)row["ChangeControl_Name"]
                        }
                    ).AddRow();

                    // The nested table has no margin and no border, so it sits flush inside the
                    // parent cell.
                    var performanceTable = new BuildMasterStyledTable
                    {
                        Style =
                        {
                            [HtmlTextWriterStyle.MarginBottom] = "0",
                            [HtmlTextWriterStyle.BorderWidth] = "0"
                        }
                    };

                    // Returns one row for each environment, saying whether the change control has
                    // been performed there.
                    var performanceStatusTargetProcedure = StoredProcs.ChangeControlPerformances_GetReleaseSummary(row["ChangeControl_Id"] as int?);
                    var environmentTable = performanceStatusTargetProcedure.ExecuteDataTable();
                    foreach (DataRow environmentRow in environmentTable.Rows)
                    {
                        bool performed = environmentRow["ChangeControlPerformed_Indicator"].Equals(Domains.YN.Yes);
                        Control perfromanceStatusDescription;
                        if (performed)
                        {
                            // Performed steps show who performed them and when, with their notes.
                            // The user name and date are encoded by hand because they are placed
                            // in raw literal markup.
                            perfromanceStatusDescription = new Control
                            {
                                Controls =
                                {
                                    new LiteralControl(
                                        $"<i> - performed by {HttpUtility.HtmlEncode(environmentRow["PerformedBy_User_Name"].ToString())} on {HttpUtility.HtmlEncode(WUtil.FormatUtcDateTime(environmentRow["Performed_Date"] as DateTime?))}</i>"),
                                    new LiteralControl("<br />"),
                                    new LiteralControl("<div style=\"margin-left: 25px; padding: 5px; font-size: smaller;\">"),
                                    new HtmlEncodedLiteral((string) environmentRow["Notes_Text"]),
                                    new LiteralControl("</div>")
                                }
                            };
                        }
                        else
                        {
                            // The current user is the assignee either when the principal is a user
                            // with the same user name, or when it is a group the user belongs to.
                            // Principal_Name is cast to string for the group lookup.
                            var isPrincipalSelfOrMyGroup =
                                (row["PrincipalType_Code"].Equals(Domains.PrincipalType.User)
                                    && row["Principal_Name"].Equals(Security.WebUserContext.Current.UserInfo.UserName)) ||
                                (row["PrincipalType_Code"].Equals(Domains.PrincipalType.Group)
                                    && Security.WebUserContext.Current.UserInfo.Groups.Contains((string) row["Principal_Name"]));

                            perfromanceStatusDescription = new Control
                            {
                                Controls =
                                {
                                    new LiteralControl("<i> - not yet performed</i>")
                                }
                            };

                            // The Perform button appears for the assignee, and for anyone holding
                            // Perform_ChangeControl_Step even when not assigned. It opens the
                            // perform page for this change control and environment.
                            if (isPrincipalSelfOrMyGroup
                                || Security.WebUserContext
                                    .Current.IsAuthorizedForTask(SecuredTask.Perform_ChangeControl_Step))
                            {
                                CUtil.Add(perfromanceStatusDescription,
                                    new LiteralControl("<span style=\"float: right;\">"),
                                    new HyperLinkButton
                                    {
                                        HyperLinkType = HyperLinkButton.HyperLinkTypes.Styled,
                                        NavigateUrl = PerformChangeControlPage.BuildUrl(
                                            applicationId: ApplicationContext.ApplicationId,
                                            changeControlId: (int)environmentRow["ChangeControl_Id"],
                                            environmentId: environmentRow["Environment_Id"] as int?),
                                        Text = $"Perform in {environmentRow["Environment_Name"]}"
                                    },
                                    new LiteralControl("</span>"));
                            }
                        }

                        performanceTable.AddRow().AddCell(
                            new StatusImg { Status = performed ? StatusType.Success : StatusType.Pending },
                            new LiteralControl(" "),
                            new LiteralControl(HttpUtility.HtmlEncode(environmentRow["Environment_Name"].ToString())),
                            perfromanceStatusDescription);

                        // The left border separates the status column. The right border is turned
                        // off so the nested table shows no outer edge.
                        performanceTable.LastCell.Style.Add("border-left", "1px solid #8EA9C4");
                        performanceTable.LastCell.Style.Add("border-right", "none");
                    }

                    this.tblChangeControls.AddCell(performanceTable);
                    // The nested table fills the cell without padding, apart from a 25px left
                    // indent under the change-control name.
                    this.tblChangeControls.LastCell.Style[HtmlTextWriterStyle.Padding] = "0";
                    this.tblChangeControls.LastCell.Style[HtmlTextWriterStyle.PaddingLeft] = "25px";
                }

                // The table is visible only when it holds more than one row, so a table left with
                // just its first row is hidden.
                this.tblChangeControls.Visible = this.tblChangeControls.Rows.Count > 1;

                // The null arguments add no filter beyond application and release. Each script
                // gets three cells: its link, its last execution, and its created or modified
                // stamp.
                var dbScripts = StoredProcs.DatabaseChangeScripts_GetChangeScripts(this.ApplicationId, this.ReleaseNumber, (YNIndicator?)null, null).ExecuteDataTable();
                foreach (DataRow row in dbScripts.Rows)
                {
                    // The Visible flags use the execution id and the provider id separately. When
                    // there was no execution, only "not executed" shows in the middle cell.
                    this.tblChangeScripts.AddRow().AddCell(
                        new System.Web.UI.WebControls.HyperLink
                        {
                            Text = row["Script_Name"].ToString(),
                            NavigateUrl = ChangeScriptPage.BuildUrl(this.ApplicationId, (int)row["Script_Id"])
                        }
                    ).AddCell(
                        new LiteralControl
                        {
                            Text = " Last Executed: ",
                            Visible = !Convert.IsDBNull(row["LastExecuted_Provider_Id"])
                        },
                        new System.Web.UI.WebControls.HyperLink
                        {
                            NavigateUrl = "../ChangeScripts/ScriptExecution.aspx?scriptExecutionId=" + row["LastExecuted_ScriptExecution_Id"].ToString(),
                            Text = WUtil.FormatUtcDateTime(row["LastExecutedOn_Date"] as DateTime?),
                            Visible = !Convert.IsDBNull(row["LastExecuted_ScriptExecution_Id"])
                        },
                        new LiteralControl
                        {
                            Text = " on ",
                            Visible = !Convert.IsDBNull(row["LastExecuted_Provider_Id"])
                        },
                        new SecuredLink
                        {
                            Text = row["LastExecuted_Provider_Name"].ToString(),
                            NavigateUrl = "../Databases/Database.aspx?providerId=" + row["LastExecuted_Provider_Id"].ToString(),
                            Visible = !Convert.IsDBNull(row["LastExecuted_Provider_Id"]),
                            Tasks = new[] { SecuredTask.View_Database }
                        },
                        new LiteralControl
                        {
                            Text = "<em>not executed</em>",
                            Visible = Convert.IsDBNull(row["LastExecuted_ScriptExecution_Id"])
                        }
                    ).AddCell(
                        new HtmlEncodedLiteral(string.Format("{2}: {0} by {1}",
                            WUtil.FormatUtcDateTime(row["ModifiedOn_Date"] as DateTime?), row["ModifiedBy_User_Name"],
                            (Object.Equals(row["CreatedOn_Date"], row["ModifiedOn_Date"]) ? "Created" : "Modified"))
                    ));
                }

                // The same rule as for change controls: the table is hidden unless a script row
                // was added.
                this.tblChangeScripts.Visible = this.tblChangeScripts.Rows.Count > 1;

                //  manage the Cancel, Restore boxes
                if (Object.Equals(this.release["ReleaseStatus_Name"], Domains.ReleaseStatus.Active) && WebUserContext.Current.IsAuthorizedForTask(SecuredTask.Manage_Release))
                {
                    // The cancel box and its modal button appear only for an Active release and a
                    // user with Manage_Release.
                    this.ctlCancelBox.Visible = true;
                    CUtil.Add(this.ctlCancelBox, new ActionButtonContainer(
                        new OpenModalButtonLink
                        {
                            Href = Pages.Releases.CancelReleasePage.BuildUrl((int)this.release["Release_Id"]),
                            InnerText = "Cancel Release " + this.release["Release_Name"],
                            ModalHeight = 300
                        }
                    ));
                }

                // A cancelled release offers Restore to users with Manage_Release.
                // CancelledOn_Date is cast directly, so a cancelled row must carry a date.
                if (release["ReleaseStatus_Name"].Equals(Domains.ReleaseStatus.Cancelled) && WebUserContext.Current.IsAuthorizedForTask(SecuredTask.Manage_Release))
                {
                    this.ctlUncancelBox.Visible = true;
                    // Without a reason the sentence ends with a full stop. With one, "because:" is
                    // followed by the reason text.
                    var cancelledReason = release["CancelledReason_Text"].ToString();
                    CUtil.Add(this.ctlUncancelBox,
                        new P("This release was canceled on ", WUtil.FormatUtcDateTime((DateTime)this.release["CancelledOn_Date"]), !string.IsNullOrWhiteSpace(cancelledReason) ? " because: " + cancelledReason : "."),
                        new P("It may be restored to active status."),
                        new ActionButtonContainer(new OpenModalButtonLink { Href = Pages.Releases.RestoreReleasePage.BuildUrl((int)this.release["Release_Id"]), InnerText = "Restore Release " + this.release["Release_Name"], ModalHeight = 300 })
                    );
                }

                // The breadcrumb gets links for this application and release.
                this.ctlBreadcrumb.AddReleaseLinks(this.ApplicationId, this.ReleaseNumber);

                // The recipe picker is limited to release-scoped recipes and is pre-filled with
                // this release.
                this.ctlRecipes.Controls.Add(new RecipePickerButton(RecipeScopes.AllReleases)
                {
                    RecipePropertyInfo = new RecipePropertyInfo { ReleaseNumber = this.ReleaseNumber, ApplicationId = this.ApplicationId }
                });
            }
        }

        /// <summary>
        /// Returns HTML for one deployable line. For example, a deployable "Api" imported from
        /// application 3, "Core", release 1.0 named "R1" gives "Api (imported from Core, R1)",
        /// where Core and R1 are links. A deployable with no referenced application id gives only
        /// the encoded name.
        /// </summary>
        private LiteralControl FormatDeployableName(string deployableName, string refReleaseNumber, string refApplicationName, int? refApplicationId, string refReleaseName)
        {
            // Every part is encoded by hand: text with HtmlEncode, attributes with
            // HtmlAttributeEncode, and the release number with UrlEncode inside the query, because
            // a LiteralControl writes its text raw.
            var str = HttpUtility.HtmlEncode(deployableName);

            if (refApplicationId != null)
            {
                str += " (";
                str += string.Format("imported from <a href=\"{0}\">{1}</a>, <a href=\"{2}\">{3}</a>",
                    HttpUtility.HtmlAttributeEncode(ApplicationOverviewPage.BuildUrl(refApplicationId.Value)),
                    HttpUtility.HtmlEncode(refApplicationName),
                    HttpUtility.HtmlAttributeEncode(string.Format("/Applications/{0}/Releases/Release.aspx?releaseNumber={1}", refApplicationId, HttpUtility.UrlEncode(refReleaseNumber))),
                    HttpUtility.HtmlEncode(refReleaseName)
                );
                str += ")";
            }

            return new LiteralControl(str);
        }

        /// <summary>
        /// Takes applicationId, releaseNumber, seq and returnUrl from the query string. It resolves
        /// the release id, deletes the note with that sequence number, then redirects. Users
        /// without Delete_ReleaseNote get a SecurityException before anything is read. A missing or
        /// non-numeric id or seq makes int.Parse throw.
        /// </summary>
        private static void DeleteReleaseNote(HttpContext ctx)
        {
            if (!Security.WebUserContext.Current.IsAuthorizedForTask(SecuredTask.Delete_ReleaseNote))
                throw new SecurityException();

            StoredProcs.Releases_DeleteReleaseNote(
                (int)StoredProcs.Releases_GetRelease(int.Parse(ctx.Request.QueryString["applicationId"]),
                    ctx.Request.QueryString["releaseNumber"]).ExecuteDataRow()["Release_Id"],
                int.Parse(ctx.Request.QueryString["seq"])
            ).ExecuteNonQuery();

            ctx.Response.Redirect(ctx.Request.QueryString["returnUrl"]);
        }

        /// <summary>
        /// For the data value "release-notes" only the release-notes gadget is rendered, built the
        /// same way as in Release_Load. Any other value goes to the base class.
        /// </summary>
        protected override void PartialRender(System.Web.UI.HtmlTextWriter writer, string data)
        {
            if (data == "release-notes")
            {
                new ReleaseNotesGadget().CreateFullSizeGadgetControl(
                    new GadgetContext(this.ApplicationId, this.ReleaseNumber)
                ).RenderControl(writer);
            }
            else
            {
                base.PartialRender(writer, data);
            }
        }
    }
}
