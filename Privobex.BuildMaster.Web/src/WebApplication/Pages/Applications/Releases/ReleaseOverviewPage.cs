/*
 * Renders the overview page for one release of an application. When the release row is missing it
 * shows a 404 banner with an error box; otherwise it builds a layout of status boxes and panels.
 * CreateChildControls reads the release from the base page and checks the ReleaseManage task once.
 * It then hands the release row, IDs and that flag to nested controls, and each of those queries
 * the database for its own section. Modal links either refresh the page or update one table when
 * closed. Two nested classes expose Ajax delete handlers that check privileges on the server
 * before deleting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ReleaseTemplates;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    /// <summary>
    /// Opening the page needs only the ReleaseView task. Each editing action inside is gated
    /// separately by ReleaseManage or another task, checked control by control.
    /// </summary>
    [Tag("releases")]
    [ApplicationCanonicalUrl("/releases/release")]
    [Privobex.Security.SecuredTaskRequired(BuildMasterSecuredTask.ReleaseView)]
    internal sealed class ReleaseOverviewPage : ReleasePageBase
    {
        /// <summary>
        /// The release is identified by its number, carried as the ReleaseNumber argument,
        /// alongside the application ID that the base URL builder receives.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber)
        {
            return BuildBaseUrl<ReleaseOverviewPage>(applicationId, Arg("ReleaseNumber", releaseNumber));
        }

        /// <summary>
        /// The early-return branch handles a missing release. Every statement after it may
        /// dereference the release row.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Release comes from the base page. It is null when no release matches the requested
            // number for this application.
            var release = this.Release;
            if (release == null)
            {
                // The status code is 404 but the page still renders a navigation banner and an
                // error box. The return stops all of the panel code below, which would otherwise
                // dereference the null release.
                this.Response.StatusCode = 404;
                this.MainContent.Add(
                    new ApplicationNavigationBanner(this.ApplicationId, this.ApplicationName + " " + this.ReleaseNumber),
                    new ContentContainer(
                        InfoBox.Error("Release " + this.ReleaseNumber + " does not exist.")
                    )
                );
                return;
            }

            // This is computed once and passed to the constructors that take a canManage flag.
            // Other nested controls make their own ReleaseManage checks.
            var canManageRelease = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ReleaseManage, applicationId: this.ApplicationId);

            // The title set here is reused as the navigation banner text further down.
            this.Title = string.Format("{0} {1}", release.Application_Name, release.Release_Name);

            // The cancel box is always built but only shown when the status is Cancelled. Its
            // restore button is also hidden from users without ReleaseManage. A null cancel reason
            // becomes an empty italic line.
            var cancelInfoBox = new InfoBox(
                InfoBoxType.Harmful,
                new P(string.Format("This release was canceled on {0}.", WUtil.FormatFriendlyUserActionTime(release.CancelledBy_User_Name, release.CancelledOn_Date))),
                new I(release.CancelledReason_Text ?? ""),
                new ActionButtonContainer(
                    new OpenModalButtonLink
                    {
                        Href = RestoreReleasePage.BuildUrl(release.Application_Id, release.Release_Number),
                        InnerText = "Restore Release " + release.Release_Name,
                        ModalHeight = 300
                    }
                ) { Visible = canManageRelease }
            )
            {
                Visible = release.ReleaseStatus_Name == Data.Domains.ReleaseStatus.Cancelled
            };


            // Queries this release's builds filtered to Deployed status and treats the first row
            // returned as the build to report. The result is null when no build is deployed.
            var latestDeployedBuild = DB.Builds_GetBuilds(
                ApplicationId,
                this.ReleaseNumber,
                Data.Domains.BuildStatus.Deployed
            ).FirstOrDefault();
            // When no deployed build exists the box is hidden. In that case the empty link text
            // and the "1" build number only fill a link that is never rendered.
            var latestDeployedInfoBox = new InfoBox(
                InfoBoxType.Success,
                new P(
                    "Build ",
                    new A(latestDeployedBuild?.Build_Number ?? string.Empty)
                    {
                        Href = BuildOverviewPage.BuildUrl(ApplicationId, this.ReleaseNumber, latestDeployedBuild?.Build_Number ?? "1")
                    },
                    " of this release was deployed."
                )
            )
            {
                Visible = latestDeployedBuild != null
            };

            // LegacyReleaseVariables, ReleaseDeployables and ReleaseNotes are configured through
            // properties. The two shown CompositeControls query in CreateChildControls. The
            // Div-based panels below query in their constructors while this method runs.
            var legacyReleaseVariables = new LegacyReleaseVariables
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumber = this.ReleaseNumber,
                ReleaseId = release.Release_Id
            };

            // The application row lets ReleaseVariables pick value renderers for this application.
            // The flag controls its edit, add and bulk-edit links.
            var releaseVariables = new ReleaseVariables(this.ApplicationRow, release, canManageRelease);
            var releaseDeployables = new ReleaseDeployables
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumber = this.ReleaseNumber
            };

            var releaseNotes = new Privobex.BuildMaster.Web.WebApplication.Controls.ReleaseNotes
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumber = this.ReleaseNumber
            };
            var issues = new Privobex.BuildMaster.Web.WebApplication.Controls.IssueSummary2(this.ApplicationId, this.ReleaseNumber, null);
            // ReleaseConfigurationFiles from the base page supplies the config file versions
            // pinned to this release. These are matched against all of the application's files.
            var configFiles = new ReleaseConfiguratonFiles(release, this.ReleaseConfigurationFiles);
            var changeControls = new ChangeControls(release);
            var changeScripts = new ChangeScripts(release);
            var restoreOrCancelBox = new RestoreOrCancelBox(release);

            // Order on the page: package tabs, cancel box and deployed box, the Build Stages
            // timeline (Active releases only), then two columns. The left column holds details,
            // target dates, config files and deployables; the right holds variables, change
            // controls and notes. Issues follow, then SQL scripts beside the restore/cancel/purge
            // box.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new ReleasePackageTabs(release),
                    cancelInfoBox,
                    latestDeployedInfoBox,
                    new TitledContainer(
                        "Build Stages",
                        new ReleaseStagesTimeline(release)
                    ) { Visible = release.ReleaseStatus_Name == Data.Domains.ReleaseStatus.Active },
                    new TwoColumnContainer(
                        new Div(
                            new ReleaseDetails(release),
                            new ReleaseTargetDates(release, canManageRelease),
                            configFiles,
                            releaseDeployables
                        ),
                        new Div(
                            releaseVariables,
                            legacyReleaseVariables,
                            changeControls,
                            releaseNotes
                        )
                    ),
                    issues,
                    new TwoColumnContainer(
                        changeScripts,
                        restoreOrCancelBox
                    )
                )
            );
        }

        /// <summary>
        /// Details panel showing the pipeline, the release template and who created the release. It
        /// has an edit link for users with ReleaseManage.
        /// </summary>
        private sealed class ReleaseDetails : SimpleVirtualCompositeControl
        {
            public ReleaseDetails(Data.Tables.Releases_Slim r)
            {
                // The template row starts with only its label. Its value cell is added below,
                // depending on the template lookup.
                var createTemplateTableRow = new StyledTableRow("Template");

                // The row is hidden when the release has no template or uses the default one. The
                // name compare ignores case, so "default" or "DEFAULT" also hides it.
                if (r.ReleaseTemplate_Name == null || string.Equals(r.ReleaseTemplate_Name, "Default", StringComparison.OrdinalIgnoreCase))
                {
                    createTemplateTableRow.Visible = false;
                }
                else
                {
                    // The template is looked up by name within the release's own application.
                    var releaseTemplate = DB.ReleaseTemplates_GetTemplateByName(r.Application_Id, r.ReleaseTemplate_Name);
                    // A failed lookup on a release with a status shows the stored name in a
                    // harmful block. Otherwise managers get a link to the template edit page,
                    // keyed by the template's ID, and everyone else gets plain text.
                    if (releaseTemplate == null && r.ReleaseStatus_Name != null)
                    {
                        var missingTemplateBlock = new InfoBlock(r.ReleaseTemplate_Name)
                        {
                            BlockType = InfoBlockType.Harmful
                        };
                        missingTemplateBlock.Attributes.Add("title", "");

                        createTemplateTableRow.Cells.Add(
                            new StyledTableCell(missingTemplateBlock)
                        );
                    }
                    else if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ReleaseManage, applicationId: r.Application_Id))
                    {
                        createTemplateTableRow.Cells.Add(new StyledTableCell(new A(EditReleaseTemplatePage.BuildUrl(r.Application_Id, releaseTemplate.ReleaseTemplate_Id), r.ReleaseTemplate_Name)));
                    }
                    else
                    {
                        createTemplateTableRow.Cells.Add(new StyledTableCell(new Span(r.ReleaseTemplate_Name)));
                    }
                }

                // The edit modal refreshes the whole page on close, so every panel reflects the
                // edited release. The Created row shows "SYSTEM" when no creating user is
                // recorded.
                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Details",
                            new ActionButtonContainer(
                                new ModalHyperLink
                                {
                                    InnerText = "edit",
                                    Href = CreateOrEditReleasePage.BuildUrl(r.Application_Id, r.Release_Number, null),
                                    RefreshOnClose = true
                                }
                            )
                            {
                                Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ReleaseManage, applicationId: r.Application_Id)
                            }
                        ),
                        new StyledTable(
                            new StyledTableRow("Pipeline", new PipelineBlock(r)),
                            createTemplateTableRow,
                            new StyledTableRow("Created", WUtil.FormatFriendlyUserActionTime(r.CreatedBy_User_Name ?? "SYSTEM", r.CreatedOn_Date))
                        )
                    )
                );
            }
        }

        /// <summary>
        /// Lists release-scoped values from the older variable store as "$name=value" items. The
        /// control hides itself when there are none.
        /// </summary>
        private sealed class LegacyReleaseVariables : CompositeControl
        {
            public int ApplicationId { get; set; }
            public string ReleaseNumber { get; set; }
            public int ReleaseId { get; set; }

            protected override void CreateChildControls()
            {
                // The value query is scoped by application and release number. The Where clause
                // keeps only rows whose scope is Release, so values at other scopes are dropped.
                var variables = DB.Variables_GetVariableValues(
                        applicationId: this.ApplicationId,
                        releaseNumber: this.ReleaseNumber
                    )
                    .Where(v => v.Scope_Code == Data.Domains.VariableScope.Release)
                    .ToList();

                // With no matching values the whole control is hidden, so no empty panel renders.
                if (variables.Count == 0)
                {
                    this.Visible = false;
                    return;
                }

                // Sensitive values are replaced by a fixed mask, so their real text is never
                // written into the page.
                var variableList = new Ul(
                    from v in variables
                    select new Li(
                        new Span("$" + v.Variable_Name) { Class = "name" },
                        "=",
                        v.Sensitive_Indicator ? "XXXXXX" : v.Value_Text
                    )
                )
                {
                    Class = "variables-list"
                };

                // The edit page is addressed by release ID rather than release number. The page
                // refreshes when the modal closes.
                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Legacy Release Variables",
                            new ActionButtonContainer(
                                new ModalHyperLink
                                {
                                    InnerText = "edit",
                                    Href = Variables.SetReleaseVariableValuesPage.BuildUrl(this.ApplicationId, this.ReleaseId),
                                    RefreshOnClose = true
                                }
                            )
                            {
                                // The edit link is gated by its own ReleaseManage check for this
                                // application.
                                Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ReleaseManage, applicationId: this.ApplicationId)
                            }
                        ),
                        new StyledTable(
                            new StyledTableRow(variableList)
                        )
                    )
                );
            }
        }

        /// <summary>
        /// Panel listing the release's variables with rendered values. Each row has an edit link
        /// and a delete button; the heading has add and bulk-edit links.
        /// </summary>
        private sealed class ReleaseVariables : Div
        {
            private readonly bool canManage;
            private readonly int releaseId;
            /// <summary>
            /// Evaluation context scoped to the application and release with no environment or
            /// build. Variable values are therefore evaluated at release level.
            /// </summary>
            private readonly IBuildMasterContext context;
            /// <summary>
            /// Kept only to choose the value renderers for this application in InitializeAsync.
            /// </summary>
            private readonly Data.Tables.Applications_Extended application;

            public ReleaseVariables(Data.Tables.Applications_Extended application, Data.Tables.Releases_Slim release, bool canManage)
            {
                this.releaseId = release.Release_Id;
                this.canManage = canManage;
                this.application = application;
                this.context = new SimpleBuildMasterContext(
                    environmentId: null,
                    applicationId: release.Application_Id,
                    releaseNumber: release.Release_Number,
                    buildNumber: null
                );

                // Adds a CSS class to the outer div.
                this.Classes.Add("variable-value-container");
            }

            /// <summary>
            /// Base initialization runs first. The async loader then runs on the thread pool and
            /// this call blocks until it finishes, so the content exists before rendering. Any
            /// exception from the loader is rethrown here as itself through GetResult.
            /// </summary>
            protected override void Initialize()
            {
                base.Initialize();

                Task.Run(InitializeAsync).GetAwaiter().GetResult();
            }

            private async Task InitializeAsync()
            {
                var releaseVariables = await new DB.Context(false).Variables_GetReleaseVariablesAsync(this.releaseId);

                // The table is created before its rows so each row's edit link and delete button
                // can target it with UpdateOnClose. Closing those modals then refreshes just this
                // table instead of the page.
                var list = new StyledTable();

                // The renderers evaluate each variable against the release context. Each
                // evaluation returns the display control plus an optional help value.
                var renderers = Privobex.BuildMaster.Variables.VariableValueRenderers.CreateForApplication(this.application);
                foreach (var variable in releaseVariables)
                {
                    var (control, valueForHelp) = await renderers.EvaluateAsync(this.context, variable);
                    // The prefix is '$' for scalar, '@' for vector and '%' for any other value
                    // type. For example, a vector variable named Servers displays as "@Servers".
                    char varTypeChar = variable.ValueType_Code == Data.Domains.VariableValueType.Scalar ? '$' : variable.ValueType_Code == Data.Domains.VariableValueType.Vector ? '@' : '%';

                    // Managers see the name as an edit link; others see it as literal text. The
                    // help icon appears only when evaluation returned a non-null help value;
                    // otherwise the cell gets an empty string.
                    list.Rows.Add(
                        new StyledTableRow(
                            new StyledTableCell(
                                new ModalHyperLink
                                {
                                    InnerText = varTypeChar + variable.Variable_Name,
                                    Href = Pages.Variables.CreateOrEditReleaseVariablePage.BuildUrl(this.releaseId, variable.Variable_Name),
                                    UpdateOnClose = list,
                                    Visible = this.canManage
                                },
                                new LiteralHtml(varTypeChar + variable.Variable_Name, true)
                                {
                                    Visible = !this.canManage
                                },
                                valueForHelp == null ? (object)"" : new BuildMaster.Web.Controls.SmallHelpIcon(valueForHelp, true) { DialogTitle = varTypeChar + variable.Variable_Name + " Value" }
                            ),
                            new StyledTableCell(control) { Class = "fixed-width" },
                            new ActionButtonContainer(
                                new BuildMaster.Web.WebApplication.Controls.SmallDeleteActionButton(
                                    ActionHandlerDirective.Create(DeleteReleaseVariable, variable.Release_Id, variable.Variable_Name),
                                    "Deleting a variable may affect plan executions. Are you sure you want to delete this variable?"
                                ) {
                                    UpdateOnClose = list
                                }
                            )
                        )
                    );
                }

                // Bulk edit opens the JSON editing page. Add opens the create page with a null
                // variable name and updates only the list on close. The whole header action area
                // needs canManage. The empty message shows when the query returned no rows.
                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Release Variables",
                            new ActionButtonContainer(
                                new ModalHyperLink(
                                    Pages.Variables.EditJsonReleaseVariablesPage.BuildUrl(this.releaseId),
                                    "bulk edit"
                                ),
                                " | ",
                                new ModalHyperLink
                                {
                                    InnerText ="add",
                                    Href = Pages.Variables.CreateOrEditReleaseVariablePage.BuildUrl(this.releaseId, null),
                                    UpdateOnClose = list
                                }
                            )
                            {
                                Visible = this.canManage
                            }
                        ),
                        list,
                        new P("There are no variables to display.") { Visible = releaseVariables.Count == 0 }
                    )
                );
            }

            /// <summary>
            /// Ajax entry point that receives only a release ID and a variable name from the
            /// client. Authorization is checked here in code against the release's owning
            /// application.
            /// </summary>
            [AjaxMethod]
            [Privobex.Security.ForceManualTaskValidation]
            private static void DeleteReleaseVariable(int releaseId, string variableName)
            {
                // The application is resolved from the release ID, so the privilege check uses the
                // application that actually owns the release.
                var appId = DB.Releases_GetReleaseById(releaseId).Application_Id;

                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ReleaseManage, applicationId: appId);
                // The delete runs only after ValidatePrivileges returns. If the check fails,
                // nothing is removed.
                DB.Variables_DeleteReleaseVariable(releaseId, variableName);
            }
        }

        /// <summary>
        /// Included Deployables panel, added only when the deployables query returns at least one
        /// row.
        /// </summary>
        private sealed class ReleaseDeployables : CompositeControl
        {
            public int ApplicationId { get; set; }
            public string ReleaseNumber { get; set; }

            protected override void CreateChildControls()
            {
                // The count comes from a query keyed by application ID alone. The nested list is
                // given both the application and the release number and loads its own rows.
                var includedDeployablesCount = DB.Releases_GetReleaseDeployables(this.ApplicationId).Count();
                var list = new ReleaseDeployablesList
                {
                    ApplicationId = this.ApplicationId,
                    ReleaseNumber = this.ReleaseNumber
                };

                // The panel is built before the count check; its edit modal refreshes the whole
                // page on close.
                var component = new TitledContainer(
                    new TitledContainerHeading(
                        "Included Deployables",
                        new ActionButtonContainer(
                            new ModalHyperLink
                            {
                                InnerText = "edit",
                                Href = EditReleaseDeployablesPage.BuildUrl(this.ApplicationId, this.ReleaseNumber, null),
                                RefreshOnClose = true
                            }
                        ) { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ReleaseManage, applicationId: this.ApplicationId) }
                    ),
                    new StyledTable(
                        new StyledTableRow(list)
                    )
                );

                // At zero the control adds no children and renders nothing.
                if (includedDeployablesCount > 0)
                    this.Controls.Add(component);
            }
        }

        /// <summary>
        /// Target Dates panel. Each assigned target appears as its name, its date or date range,
        /// and a delete button for managers.
        /// </summary>
        private sealed class ReleaseTargetDates : Div
        {
            public ReleaseTargetDates(Data.Tables.Releases_Slim r, bool canManage)
            {
                // Each row is built directly in the constructor from the target-date query for
                // this release ID.
                var targets = DB.Releases_GetReleaseTargetDates(r.Release_Id);
                var table = new StyledTable();

                foreach (var t in targets)
                {
                    // Managers get the name as an edit link, others plain text. Equal start and
                    // end dates show one short date; otherwise "start - end" is shown, both in the
                    // current culture's short date format.
                    table.Rows.Add(
                        new StyledTableRow(
                            canManage ? new ModalHyperLink(EditReleaseTargetDatePage.BuildUrl(r.Application_Id, r.Release_Id, t.ReleaseTargetDate_Id), t.Target_Name) : (Control)new Span(t.Target_Name),
                            (t.Start_Date == t.End_Date)
                                ? t.Start_Date.ToShortDateString()
                                : t.Start_Date.ToShortDateString() + " - " + t.End_Date.ToShortDateString(),
                            new ActionButtonContainer(
                                new BuildMaster.Web.WebApplication.Controls.SmallDeleteActionButton(
                                    ActionHandlerDirective.Create(DeleteTargetDate, t.Release_Id, t.ReleaseTargetDate_Id),
                                    "Are you sure you want to delete this release target date? This action cannot be undone."
                                ) { UpdateOnClose = table }
                            )
                            {
                                // Delete buttons follow the canManage flag passed in by the page.
                                // The delete updates only this table when done.
                                Visible = canManage
                            }
                        )
                    );
                }

                // A single message row replaces the empty table.
                if (targets.Count == 0)
                    table.Rows.Add(new StyledTableRow("There are no target dates assigned for this release."));

                // The create link has its own ReleaseManage check and refreshes the page on close.
                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Target Dates",
                            new ActionButtonContainer(
                                new ModalHyperLink
                                {
                                    InnerText ="create",
                                    Href = EditReleaseTargetDatePage.BuildUrl(r.Application_Id, r.Release_Id, null),
                                    RefreshOnClose = true
                                }
                            )
                            {
                                Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ReleaseManage, applicationId: r.Application_Id)
                            }
                        ),
                        table
                    )
                );
            }

            /// <summary>
            /// Ajax handler that deletes one target date. It first proves the target date belongs
            /// to the given release, then checks ReleaseManage on that release's application, then
            /// deletes.
            /// </summary>
            [AjaxMethod]
            [Privobex.Security.ForceManualTaskValidation]
            private static void DeleteTargetDate(int releaseId, int releaseTargetDateId)
            {
                // The release is loaded first because its application ID drives the privilege
                // check below.
                var release = DB.Releases_GetReleaseById(releaseId);
                // Throws when the ID is not among this release's target dates. This blocks
                // deleting another release's target date through this release ID.
                if (DB.Releases_GetReleaseTargetDates(releaseId).FirstOrDefault(t => t.ReleaseTargetDate_Id == releaseTargetDateId) == null)
                    throw new InvalidOperationException("Release target not found for specified release.");

                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ReleaseManage, applicationId: release.Application_Id);

                DB.Releases_DeleteReleaseTargetDate(releaseTargetDateId);
            }
        }

        /// <summary>
        /// Config File Versions panel. It lists every config file of the application with the
        /// version pinned to this release, or the latest version when none is pinned.
        /// </summary>
        private sealed class ReleaseConfiguratonFiles : Div
        {
            public ReleaseConfiguratonFiles(Data.Tables.Releases_Slim release, IEnumerable<Data.Tables.ReleaseConfigurationFiles> releaseConfigFiles)
            {
                // Both tasks only choose the header link text: "manage" with ConfigFileAdmin, else
                // "view" with ConfigFileView, else "details". The link itself and its target are
                // the same in each case.
                var canManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigFileAdmin, applicationId: release.Application_Id);
                var canView = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigFileView, applicationId: release.Application_Id);

                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Config File Versions",
                            new ActionButtonContainer(
                                new A(
                                    Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration.ConfigurationFileOverviewPage.BuildUrl(release.Application_Id),
                                    canManage ? "manage" : canView ? "view" : "details"
                                )
                            )
                        ),
                        new StyledTable(EnumerateRows(release, releaseConfigFiles))
                    )
                );
            }

            /// <summary>
            /// Iterator method: the file query and the join run only when the returned sequence is
            /// enumerated, not when the constructor executes.
            /// </summary>
            private IEnumerable<StyledTableRow> EnumerateRows(Data.Tables.Releases_Slim release, IEnumerable<Data.Tables.ReleaseConfigurationFiles> releaseConfigFiles)
            {
                var configFiles = DB.ConfigurationFiles_GetConfigurationFiles(release.Application_Id);

                // GroupJoin acts as a left join: every application file is kept and paired with
                // the first release entry that has the same file ID, or with null. For example,
                // files A and B with only B pinned give A→null and B→its entry.
                var joined = configFiles.ConfigurationFiles_Extended.GroupJoin(releaseConfigFiles,
                    c => c.ConfigurationFile_Id,
                    rc => rc.ConfigurationFile_Id,
                    (c, rc) => new { ConfigFile = c, ReleaseConfigFile = rc.FirstOrDefault() }
                );

                if (!joined.Any())
                {
                    yield return new StyledTableRow("There are no configuration files for this application.");
                }
                else
                {
                    foreach (var config in joined)
                    {
                        // A named file shows its name followed by its path in italics inside
                        // parentheses; an unnamed file shows the path alone. A non-empty
                        // deployable name is then appended to this first cell.
                        var tempRow = new StyledTableRow(
                            !string.IsNullOrEmpty(config.ConfigFile.ConfigurationFile_Name)
                                ? new StyledTableCell(
                                    new Span(config.ConfigFile.ConfigurationFile_Name),
                                    " (", new I(config.ConfigFile.FilePath_Text), ")"
                                )
                                : new StyledTableCell(config.ConfigFile.FilePath_Text)
                        );

                        if (!string.IsNullOrEmpty(config.ConfigFile.Deployable_Name))
                        {
                            tempRow.Cells.First().Controls.Add(
                                new LiteralHtml(" (" + config.ConfigFile.Deployable_Name + ")", true)
                            );
                        }

                        // A file with no versions gets a warning that spans the version and action
                        // columns, and no set link.
                        if (config.ConfigFile.LatestVersion_Version_Number == null)
                        {
                            tempRow.Cells.Add(
                                new StyledTableCell(
                                    new InfoBlock("No versions")
                                    {
                                        BlockType = InfoBlockType.Warning,
                                        Solid = false
                                    }
                                )
                                {
                                    ColumnSpan = 2
                                }
                            );
                        }
                        else
                        {
                            // An unpinned file shows the latest version number marked "(latest)".
                            // A pinned file shows "v" followed by the pinned version number.
                            if (config.ReleaseConfigFile == null)
                            {
                                tempRow.Cells.Add(
                                    new StyledTableCell(
                                        new Span(config.ConfigFile.LatestVersion_Version_Number),
                                        new I(" (latest)")
                                    )
                                );
                            }
                            else
                            {
                                tempRow.Cells.Add(
                                    new StyledTableCell("v" + config.ReleaseConfigFile.Version_Number.ToString())
                                );
                            }

                            var setVersionButton = new ModalHyperLink
                            {
                                InnerText = "set",
                                Href = SetReleaseConfigurationFileVersion.BuildUrl(release.Application_Id, release.Release_Number, config.ConfigFile.ConfigurationFile_Id)
                            };

                            // The set link needs both ReleaseManage and ConfigFileManage for the
                            // file's own application.
                            setVersionButton.Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ReleaseManage, applicationId: config.ConfigFile.Application_Id) && WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigFileManage, applicationId: config.ConfigFile.Application_Id);

                            tempRow.Cells.Add(
                                new StyledTableCell(
                                    new ActionButtonContainer(setVersionButton)
                                )
                            );
                        }

                        yield return tempRow;
                    }
                }
            }
        }

        /// <summary>
        /// Change Controls panel. It is active only when the legacy change-controls setting is on;
        /// otherwise it hides itself and returns before any query.
        /// </summary>
        private sealed class ChangeControls : Div
        {
            public ChangeControls(Data.Tables.Releases_Slim release)
            {
                if (!BuildMasterConfig.Legacy.ChangeControls)
                {
                    this.Visible = false;
                    return;
                }

                var changeControls = DB.ChangeControls_GetChangeControls(release.Application_Id, release.Release_Number, YNIndicator.No).ChangeControls_Extended;

                var rowTable = new StyledTable();

                foreach (var cc in changeControls)
                {
                    // A row is added with the linked control name, and the chain then adds another
                    // row. The AddCell after the loop places this control's per-environment table
                    // into that row.
                    rowTable.AddRow().AddCell(
                        new A(Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeControls.ChangeControlDetailsPage.BuildUrl(cc.Application_Id, cc.ChangeControl_Id), cc.ChangeControl_Name)
                    ).AddRow();

                    var ctable = new StyledTable();
                    // Each summary row describes one environment and whether the control has been
                    // performed there.
                    foreach (var perf in DB.ChangeControlPerformances_GetReleaseSummary(cc.ChangeControl_Id))
                    {
                        Control perfControl;

                        // A performed entry shows who performed it and when, then a line break and
                        // the notes in an indented smaller div.
                        if (perf.ChangeControlPerformed_Indicator)
                        {
                            perfControl = new Control();
                            perfControl.Controls.Add(
                                new I(" - performed on " + WUtil.FormatFriendlyUserActionTime(perf.PerformedBy_User_Name, perf.Performed_Date)),
                                new LiteralControl("<br />"),
                                new Div(perf.Notes_Text) { Style = "margin-left: 13px; padding: 5px; font-size: smaller;" }
                            );
                        }
                        else
                        {
                            // The current user may perform the control when the principal type is
                            // "U" and the name equals the user's name exactly, or when the type is
                            // "G" and the user belongs to that group. Other type codes never
                            // match.
                            bool allowChange = (cc.PrincipalType_Code.Equals("U") && cc.Principal_Name.Equals(WebUserContext.UserInfo.Name))
                                || (cc.PrincipalType_Code.Equals("G") && WebUserContext.UserInfo.IsMemberOfGroup(cc.Principal_Name));

                            perfControl = new Span(new I(" - not yet performed"));

                            // The perform link is also shown to anyone holding
                            // ChangeControlOverview. That check is made without an application ID.
                            if (allowChange || WebUserContext.CanPerformTask(BuildMasterSecuredTask.ChangeControlOverview))
                            {
                                perfControl.Controls.Add(
                                    new Span(
                                        new ModalHyperLink
                                        {
                                            InnerText = "perform",
                                            Href = Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeControls.PerformChangeControlPage.BuildUrl(release.Application_Id, perf.ChangeControl_Id, perf.Environment_Id)
                                        }
                                    )
                                    {
                                        Style = "float: right;"
                                    }
                                );
                            }
                        }

                        // The environment block is styled good once performed and warning while
                        // pending.
                        ctable.AddRow().AddCell(
                            new InfoBlock(perf.Environment_Name) { Solid = false, BlockType = perf.ChangeControlPerformed_Indicator ? InfoBlockType.Good : InfoBlockType.Warning },
                            perfControl
                        );
                    }

                    rowTable.AddCell(ctable).LastCell().Style += "padding: 0; padding-left: 5px;";
                }

                // With no change controls the table is hidden and the message paragraph shows
                // instead.
                rowTable.Visible = changeControls.Count > 0;

                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Change Controls",
                            new ActionButtonContainer(
                                new A(
                                    Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeControls.ChangeControlsOverviewPage.BuildUrl(release.Application_Id),
                                    "manage"
                                )
                            )
                            {
                                Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ChangeControlOverview, applicationId: release.Application_Id)
                            }
                        ),
                        rowTable,
                        new P("There are no change controls for this release.") { Visible = changeControls.Count == 0 }
                    )
                );
            }
        }

        /// <summary>
        /// SQL Scripts panel listing the release's change scripts. Each script name links to its
        /// page only for users with ChangeScriptView.
        /// </summary>
        private sealed class ChangeScripts : Div
        {
            public ChangeScripts(Data.Tables.Releases_Slim release)
            {
                var table = new StyledTable();
                var scripts = DB.DatabaseChangeScripts_GetChangeScripts(release.Application_Id, release.Release_Number);

                foreach (var script in scripts)
                {
                    // Each row gets the name link plus an empty second cell. This keeps two
                    // columns, matching the two-column span of the empty message.
                    table.AddRow().AddCell(
                        new A(Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts.ChangeScriptPage.BuildUrl(release.Application_Id, script.Script_Id), script.Script_Name)
                        {
                            Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ChangeScriptView, applicationId: release.Application_Id)
                        }
                    ).AddCell();
                }

                // The placeholder row spans both columns when the release has no scripts.
                if (!scripts.Any())
                    table.AddRow().AddCell("There are no change scripts for this release.").ColSpanLastCell(2);

                this.Controls.Add(
                    new TitledContainer(
                        "SQL Scripts",
                        table
                    )
                );
            }
        }

        /// <summary>
        /// Bottom-right action box. It stays empty for users without ReleaseManage. An Active
        /// release gets a cancel button. Any other status gets a purge button only when the user
        /// also holds ReleaseDetailsPurge, checked without an application ID.
        /// </summary>
        private sealed class RestoreOrCancelBox : Div
        {
            public RestoreOrCancelBox(Data.Tables.Releases_Slim release)
            {
                if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ReleaseManage, applicationId: release.Application_Id))
                {
                    return;
                }

                // Restoring a cancelled release is offered by the cancel info box at the top of
                // the page, not here.
                if (release.ReleaseStatus_Name == Data.Domains.ReleaseStatus.Active)
                {
                    this.Controls.Add(
                        new ActionButtonContainer(
                            new OpenModalButtonLink
                            {
                                Href = CancelReleasePage.BuildUrl(release.Application_Id, release.Release_Number),
                                InnerText = "Cancel Release " + release.Release_Name,
                                ModalHeight = 300,
                                Class = "button solid red"
                            }
                        )
                    );
                }
                else if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ReleaseDetailsPurge))
                {
                    this.Controls.Add(
                        new ActionButtonContainer(
                            new OpenModalButtonLink(PurgeReleasePage.BuildUrl(release.Application_Id, release.Release_Number), "Purge Release " + release.Release_Name)
                            {
                                Class = "button solid red"
                            }
                        )
                    );
                }
            }
        }
    }
}
