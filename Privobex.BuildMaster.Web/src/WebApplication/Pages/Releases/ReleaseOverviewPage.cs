/*
 * Renders the overview page for one release of one application. It first checks that the release
 * exists and belongs to the application in the request. It then evaluates the release variables
 * and stacks panels: a cancellation notice, the deployed build, the stage timeline, details,
 * target dates, config file versions, deployables, variables, release notes, issues, change
 * scripts and cancel/purge buttons. Each nested panel takes the shared ReleaseModel and builds its
 * markup in its constructor, and several of them query the database directly. Two static Ajax
 * handlers delete a release variable or a target date, and both check ManageReleases against the
 * release's own application before deleting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration;
using Privobex.BuildMaster.Web.WebApplication.Pages.ReleaseTemplates;
using Privobex.BuildMaster.Web.WebApplication.Pages.Variables;
using Privobex.BuildMaster.Variables;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.Security;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Releases
{
    /// <summary>
    /// The attributes give the page its canonical route and mark ViewReleases as its required task;
    /// ManageReleases and other finer checks happen inside the page and its panels.
    /// </summary>
    [CanonicalUrl("/releases/release")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewReleases)]
    internal sealed class ReleaseOverviewPage : ReleasePage, IApplicationHandler
    {
        /// <summary>
        /// Builds this page's URL from the application plus a ReleaseId argument, so BuildUrl(app,
        /// 42) yields the page route carrying ReleaseId=42 for that application.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId, int releaseId) => BuildUrlBase<ReleaseOverviewPage>(applicationId, Arg("ReleaseId", releaseId));

        /// <summary>
        /// Holds the application taken from the request; it is compared with the release's own
        /// application so a release ID cannot be viewed under a different application.
        /// </summary>
        public ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// Asynchronous only because variable values are evaluated with an awaited renderer; all
        /// other panels are built synchronously.
        /// </summary>
        protected override async System.Threading.Tasks.Task CreateChildControlsAsync()
        {
            var releaseModel = this.ReleaseModel;
            var release = releaseModel.Release;
            // A missing release, or one whose Application_Id differs from the requested
            // application, gets a 404 and an error box, and no other panel is built. For example,
            // release 7 owned by application 3 but requested under application 5 takes this
            // branch.
            if (release == null || release.Application_Id != this.ApplicationId)
            {
                this.Context.Response.StatusCode = 404;
                this.MainContent.Add(new ApplicationNavigationBanner(this.ApplicationId.Id, this.ApplicationId.Name + " Releases"), new ContentContainer(InfoBox.Error($"Release (ID={this.ReleaseId}) does not exist.")));
                return;
            }

            // Computed once for the page's application and handed to the variables panel; the
            // other panels read model.CanManage instead.
            var canManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageReleases, applicationId: (int?)this.ApplicationId);
            // The title combines the application and release names and is reused below as the
            // banner text.
            this.Title = string.Format("{0} {1}", release.Application_Name, release.Release_Name);

            // The cancellation notice is always built but shown only for Cancelled releases; a
            // null cancel reason renders as empty italics, and the restore button inside is hidden
            // from users who cannot manage releases.
            var ctlCanceled = new InfoBox(
                InfoBoxType.Warning,
                new P($"This release was canceled on {WUtil.FormatFriendlyUserActionTime(release.CancelledBy_User_Name, release.CancelledOn_Date)}."),
                new I(release.CancelledReason_Text ?? ""),
                new ActionButtonContainer(
                    new OpenModalButtonLink()
                    {
                        Href = RestoreReleasePage.BuildUrl(release.Release_Id),
                        InnerText =  "Restore Release " + release.Release_Name,
                        ModalHeight = 300
                    }
                ) { Visible = canManage }
            )
            {
                Visible = release.ReleaseStatus_Name == ReleaseStatus.Cancelled
            };
            // The "deployed" notice links to the release's deployed build and is hidden when the
            // model has none.
            var deployedBuild = releaseModel.DeployedBuild;
            var ctlDeployed = InfoBox.Info();
            if (deployedBuild != null)
            {
                ctlDeployed.Controls.Add(new P(new A(BuildOverviewPage.BuildUrl(deployedBuild), "Build " + deployedBuild.Build_Number), " of this release was deployed."));
            }
            else
            {
                ctlDeployed.Visible = false;
            }

            // The renderer is created for this release's application, and the context fills in
            // only the application and release IDs, so variables are evaluated at release scope.
            var renderer = VariableValueRenderers.CreateForApplication(ApplicationCache.GetApplication(release.Application_Id));
            var context = new SimpleBuildMasterContext(null, release.Application_Id, null, null, null, null, null, null, releaseId: release.Release_Id);
            // Returns one result per variable; ReleaseVariables pairs the results with
            // model.Variables by position, so both lists must keep the same order.
            var renderResults = await renderer.EvaluateAsync(context, ReleaseModel.Variables);

            // The variables panel takes the page-level canManage rather than the model's flag.
            var vars = new ReleaseVariables(releaseModel, canManage, renderResults);
            var deployables = new ReleaseDeployables(releaseModel);
            var releaseNotes = new Privobex.BuildMaster.Web.WebApplication.Controls.ReleaseNotes(releaseModel);

            // Issues are looked up by application ID and release number rather than by release ID.
            var releaseIssues = new IssueSummary2(releaseModel.Release.Application_Id, releaseModel.Release.Release_Number);

            var files = new ReleaseConfiguratonFiles(releaseModel);
            var scripts = new ChangeScripts(releaseModel);
            var box = new RestoreOrCancelBox(releaseModel);

            // Panels appear in this order; the build stages timeline shows only for Active
            // releases, and the cancel/purge box sits beside the change scripts at the bottom.
            this.MainContent.Add(
                new ApplicationNavigationBanner(release.Application_Id, this.Title),
                new ContentContainer(
                    new ReleaseAndBuildTabs(releaseModel),
                    ctlCanceled,
                    ctlDeployed,
                    new TitledContainer(
                        "Build Stages",
                        new ReleaseStagesTimeline(releaseModel)
                    )
                    {
                        Visible = release.ReleaseStatus_Name == ReleaseStatus.Active
                    },
                    new TwoColumnContainer(
                        new Div(
                            new ReleaseDetails(releaseModel),
                            new ReleaseTargetDates(releaseModel),
                            files,
                            deployables
                        ),
                        new Div(vars, releaseNotes)
                    ),
                    releaseIssues,
                    new TwoColumnContainer(scripts, box)
                )
            );
        }

        /// <summary>
        /// Shows the pipeline, an optional template row and the creation stamp, with an edit link
        /// for managers; a missing creator is shown as SYSTEM.
        /// </summary>
        private sealed class ReleaseDetails : SimpleVirtualCompositeControl
        {
            public ReleaseDetails(ReleaseModel model)
            {
                var release = model.Release;
                var appConfig = ApplicationConfiguration.TryCreate(release.Application_Id);
                // TryCreate may return null, so the null-conditional yields null and the coalesce
                // falls back to "Default" as the template name to hide.
                var defaultTemplateName = AH.CoalesceString(appConfig?.DefaultReleaseTemplateName, "Default");
                var templateRow = new StyledTableRow("Template");
                // The template row is hidden when the release has no template or uses the default
                // one, compared case-insensitively, so "default" matches "Default".
                if (release.ReleaseTemplate_Name is null || string.Equals(release.ReleaseTemplate_Name, defaultTemplateName, StringComparison.OrdinalIgnoreCase))
                {
                    templateRow.Visible = false;
                }
                else
                {
                    // Looks the template up by application and name so the row can link to the
                    // template's ID.
                    var result = ReleaseTemplate.LoadFromRaft(release.Application_Id, release.ReleaseTemplate_Name);
                    // A template that cannot be loaded, on a release with a status, is shown as a
                    // "not installed" block instead of a link.
                    if (result.ReleaseTemplate is null && release.ReleaseStatus_Name != null)
                    {
                        var notInstalledBlock = new InfoBlock(release.ReleaseTemplate_Name) { BlockType = InfoBlockType.NotInstalled };
                        notInstalledBlock.Attributes.Add("title", "");
                        templateRow.Cells.Add(new StyledTableCell(notInstalledBlock));
                    }
                    else if (model.CanManage)
                    {
                        templateRow.Cells.Add(
                            new StyledTableCell(
                                new A(EditReleaseTemplatePage.BuildUrl(model.Release.Application_Id, result.ReleaseTemplateId), release.ReleaseTemplate_Name)
                            )
                        );
                    }
                    else
                    {
                        templateRow.Cells.Add(new StyledTableCell(new Span(release.ReleaseTemplate_Name)));
                    }
                }

                // The edit link reloads the page when its modal closes, so the edited details show
                // up.
                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Details",
                            new ActionButtonContainer(
                                new ModalHyperLink
                                {
                                    InnerText = "edit",
                                    Href = CreateOrEditReleasePage.BuildUrl(release.Application_Id, release.Release_Number, null),
                                    RefreshOnClose = true
                                }
                            )
                            {
                                Visible = model.CanManage
                            }
                        ),
                        new StyledTable(
                            new StyledTableRow(
                                "Pipeline",
                                new PipelineHyperlink(release.Application_Id, release.Pipeline_Name)
                            ),
                            templateRow,
                            new StyledTableRow(
                                "Created",
                                WUtil.FormatFriendlyUserActionTime(release.CreatedBy_User_Name ?? "SYSTEM", release.CreatedOn_Date)
                            )
                        )
                    )
                );
            }
        }

        /// <summary>
        /// Lists each release variable with its sigil, its rendered value and a delete button, with
        /// edit and add links for managers.
        /// </summary>
        private sealed class ReleaseVariables : Div
        {
            public ReleaseVariables(ReleaseModel model, bool canManage, IReadOnlyList<VariableValueRenderers.Result> variableRenderResults)
            {
                var release = model.Release;

                this.Classes.Add("variable-value-container");

                var variables = model.Variables;

                var table = new StyledTable();
                // Zip pairs each variable with the render result at the same index and stops at
                // the shorter list, so a surplus on either side is silently dropped.
                foreach (var (variable, render) in variables.Zip(variableRenderResults, (v, r) => (v, r)))
                {
                    // Scalar variables get '$', vectors get '@', and every other value type gets
                    // '%', so a scalar named Foo is shown as $Foo.
                    var variablePrefix = variable.ValueType_Code == VariableValueType.Scalar ? '$' : variable.ValueType_Code == VariableValueType.Vector ? '@' : '%';

                    // For managers the name is an edit link and for others it is plain text; a
                    // help icon is added only when the render result carries help text.
                    table.Rows.Add(
                        new StyledTableRow(
                            new StyledTableCell(
                                new ModalHyperLink
                                {
                                    InnerText = variablePrefix + variable.Variable_Name,
                                    Href = CreateOrEditReleaseVariablePage.BuildUrl(release.Release_Id, variable.Variable_Name),
                                    UpdateOnClose = table,
                                    Visible = canManage
                                },
                                new LiteralHtml(variablePrefix + variable.Variable_Name, true)
                                {
                                    Visible = !canManage
                                },
                                render.HelpText is null ? (object)"" : new SmallHelpIcon(render.HelpText, true) { DialogTitle = variablePrefix + variable.Variable_Name + " Value" }
                            ),
                            new StyledTableCell(render.Control)
                            {
                                Class = "fixed-width"
                            },
                            new ActionButtonContainer(
                                new BuildMaster.Web.WebApplication.Controls.SmallDeleteActionButton(
                                    ActionHandlerDirective.Create(DeleteReleaseVariable, (int)variable.Release_Id, variable.Variable_Name),
                                    "Deleting a variable may affect plan executions. Are you sure you want to delete this variable?"
                                )
                                {
                                    UpdateOnClose = table
                                }
                            )
                        )
                    );
                }

                // The heading's bulk edit and add links show only for managers, and an empty-list
                // message shows when the release has no variables.
                var list = new TitledContainer(
                    new TitledContainerHeading("Release Variables", new ActionButtonContainer(new ModalHyperLink(EditJsonReleaseVariablesPage.BuildUrl(release.Release_Id), "bulk edit"), " | ", new ModalHyperLink { InnerText = "add", Href = CreateOrEditReleaseVariablePage.BuildUrl(release.Release_Id, null), UpdateOnClose = table }) { Visible = canManage }),
                    table,
                    new P("There are no variables to display.") { Visible = variables.Count == 0 }
                );

                this.Controls.Add(list);
            }

            /// <summary>
            /// Task checks are done by hand here: the release is loaded to find its application,
            /// ManageReleases is validated for that application, and only then is the variable
            /// deleted.
            /// </summary>
            [AjaxMethod, ForceManualTaskValidation]
            private static void DeleteReleaseVariable(int releaseId, string variableName)
            {
                int appId = Privobex.BuildMaster.Data.DB.Releases_GetReleaseById(releaseId).Application_Id;
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageReleases, applicationId: appId);
                Privobex.BuildMaster.Data.DB.Variables_DeleteReleaseVariable(releaseId, variableName);
            }
        }

        /// <summary>
        /// Adds nothing at all when the application defines no deployables; otherwise it shows the
        /// release's included deployables with an edit link for managers.
        /// </summary>
        private sealed class ReleaseDeployables : SimpleVirtualCompositeControl
        {
            public ReleaseDeployables(ReleaseModel model)
            {
                if (!model.ApplicationModel.Deployables.Any())
                    return;

                // The list control finds the release by application ID and release number.
                var list = new ReleaseDeployablesList
                {
                    ApplicationId = model.Release.Application_Id,
                    ReleaseNumber = model.Release.Release_Number
                };

                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Included Deployables",
                            new ActionButtonContainer(
                                new ModalHyperLink
                                {
                                    InnerText = "edit",
                                    Href = EditReleaseDeployablesPage.BuildUrl(model.Release.Application_Id, model.Release.Release_Number),
                                    RefreshOnClose = true
                                }
                            )
                            {
                                Visible = model.CanManage
                            }
                        ),
                        new StyledTable(new StyledTableRow(list))
                    )
                );
            }


        }
        /// <summary>
        /// Lists the release's target dates with edit and delete links for managers, plus a create
        /// link.
        /// </summary>
        private sealed class ReleaseTargetDates : Div
        {
            public ReleaseTargetDates(ReleaseModel model)
            {
                var release = model.Release;
                var canManage = model.CanManage;

            // Target dates are read straight from the database rather than from the model.
            var targetDates = DB.Releases_GetReleaseTargetDates(release.Release_Id);

                var table = new StyledTable();
                foreach (var target in targetDates)
                {
                    table.Rows.Add(
                        new StyledTableRow(
                            !canManage ? (object)new Span(target.Target_Name) : new ModalHyperLink(EditReleaseTargetDatePage.BuildUrl(release.Release_Id, target.ReleaseTargetDate_Id), target.Target_Name),
                            target.Start_Date == target.End_Date ? target.Start_Date?.ToShortDateString() : target.Start_Date?.ToShortDateString() + " - " + target.End_Date?.ToShortDateString(),
                            new ActionButtonContainer(
                                new BuildMaster.Web.WebApplication.Controls.SmallDeleteActionButton(
                                    ActionHandlerDirective.Create(DeleteTargetDate, target.Release_Id, target.ReleaseTargetDate_Id),
                                    "Are you sure you want to delete this release target date? This action cannot be undone."
                                )
                                {
                                    UpdateOnClose = table
                                }
                            )
                            {
                                // The delete button is hidden unless the user can manage the
                                // release.
                                Visible = canManage
                            }
                        )
                    );
                }

                // Adds a single placeholder row when the release has no target dates.
                if (targetDates.Count == 0)
                    table.Rows.Add(new StyledTableRow("There are no target dates assigned for this release."));

                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Target Dates",
                            new ActionButtonContainer(
                                new ModalHyperLink
                                {
                                    InnerText = "create",
                                    Href = EditReleaseTargetDatePage.BuildUrl(release.Release_Id, null),
                                    RefreshOnClose = true
                                }
                            )
                            {
                                Visible = canManage
                            }
                        ),
                        table
                    )
                );
            }

            /// <summary>
            /// First confirms that the target date belongs to the given release, throwing
            /// otherwise. Then it validates ManageReleases for that release's application, and only
            /// then deletes. The delete call takes the target-date ID alone, so the membership
            /// check is what ties it to the release whose application was checked.
            /// </summary>
            [AjaxMethod, ForceManualTaskValidation]
            private static void DeleteTargetDate(int releaseId, int releaseTargetDateId)
            {
                var release = DB.Releases_GetReleaseById(releaseId);

                if (DB.Releases_GetReleaseTargetDates(releaseId).FirstOrDefault(t => t.ReleaseTargetDate_Id == releaseTargetDateId) == null)
                    throw new InvalidOperationException("Release target not found for specified release.");

                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageReleases, applicationId: release.Application_Id);

                DB.Releases_DeleteReleaseTargetDate(releaseTargetDateId);
            }
        }
        /// <summary>
        /// Shows, for each of the application's config files, the version the release uses. The
        /// heading link reads "manage", "view" or "details" depending on the user's config-file
        /// permissions.
        /// </summary>
        private sealed class ReleaseConfiguratonFiles : Div
        {
            public ReleaseConfiguratonFiles(ReleaseModel model)
            {
                var release = model.Release;
                var releaseConfigFiles = model.ReleaseConfigurationFiles;

                var canManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageConfigFiles, applicationId: release.Application_Id);
                var canView = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewConfigFiles, applicationId: release.Application_Id);

                this.Controls.Add(new TitledContainer(
                    new TitledContainerHeading(
                        "Config File Versions",
                        new ActionButtonContainer(new A(ConfigurationFileOverviewPage.BuildUrl(release.Application_Id), canManage ? "manage" : canView ? "view" : "details"))
                    ),
                    new StyledTable(EnumerateRows(release, releaseConfigFiles))));
            }

            /// <summary>
            /// An iterator, so its query runs only when the table enumerates the rows.
            /// </summary>
            private IEnumerable<StyledTableRow> EnumerateRows(BuildMaster.Data.Tables.Releases_Slim release, IEnumerable<BuildMaster.Data.Tables.ReleaseConfigurationFiles> releaseConfigFiles)
            {
                var appConfigFiles = DB.ConfigurationFiles_GetConfigurationFiles(release.Application_Id, null, null, null).ConfigurationFiles_Extended;

                // The group join is a left outer join: every application config file yields one
                // item, paired with its first matching release record or with null.
                var zipped = from c in appConfigFiles
                             join rc in releaseConfigFiles on c.ConfigurationFile_Id equals rc.ConfigurationFile_Id into g
                             select new { ConfigFile = c, ReleaseConfigFile = g.FirstOrDefault() };

                // Because the join yields one item per application config file, the placeholder
                // row appears exactly when the application has no config files.
                if (!zipped.Any())
                {
                    yield return new StyledTableRow("There are no configuration files for this application.");
                }
                else
                {
                    foreach (var item in zipped)
                    {
                        // The first cell shows "name (path)" when the file has a name, and
                        // otherwise just the path.
                        var row = new StyledTableRow(
                            !string.IsNullOrEmpty(item.ConfigFile.ConfigurationFile_Name) ?
                            new StyledTableCell(
                                new Span(item.ConfigFile.ConfigurationFile_Name),
                                " (",
                                new I(item.ConfigFile.FilePath_Text),
                                ")"
                            ) :
                            new StyledTableCell(item.ConfigFile.FilePath_Text)
                        );

                        // A deployable name, when present, is appended to the first cell in
                        // parentheses.
                        if (!string.IsNullOrEmpty(item.ConfigFile.Deployable_Name))
                        {
                            row.Cells.First().Controls.Add(
                                new LiteralHtml(" (" + item.ConfigFile.Deployable_Name + ")", true)
                            );
                        }

                        // A file with no versions gets one "No versions" block spanning the
                        // version and action columns, so no "set" link is shown for it.
                        if (item.ConfigFile.LatestVersion_Version_Number == null)
                        {
                            row.Cells.Add(new StyledTableCell(new InfoBlock("No versions") { BlockType = InfoBlockType.Ignored, Solid = false }) { ColumnSpan = 2 });
                        }
                        else
                        {
                            // Without a release-specific record the file's latest version is shown
                            // and marked "(latest)"; a record with version 3 is shown as "v3".
                            if (item.ReleaseConfigFile == null)
                            {
                                row.Cells.Add(new StyledTableCell(new Span(item.ConfigFile.LatestVersion_Version_Number), new I(" (latest)")));
                            }
                            else
                            {
                                row.Cells.Add(new StyledTableCell("v" + item.ReleaseConfigFile.Version_Number));
                            }

                            // The "set" link needs both ManageReleases and DeployConfigFiles on
                            // the file's own application.
                            row.Cells.Add(
                                new StyledTableCell(
                                    new ActionButtonContainer(
                                        new ModalHyperLink
                                        {
                                            InnerText = "set",
                                            Href = SetReleaseConfigurationFileVersion.BuildUrl(release.Release_Id, item.ConfigFile.ConfigurationFile_Id),
                                            Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageReleases, applicationId: item.ConfigFile.Application_Id) && WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeployConfigFiles, applicationId: item.ConfigFile.Application_Id)
                                        }
                                    )
                                )
                            );
                        }

                        yield return row;
                    }
                }
            }
        }
        /// <summary>
        /// Lists the change scripts tied to this application and release number. Each row holds a
        /// link, visible only with ViewPackages, and an empty second cell, and a two-column
        /// placeholder is shown when there are none.
        /// </summary>
        private sealed class ChangeScripts : Div
        {
            public ChangeScripts(ReleaseModel model)
            {
                var release = model.Release;

                var table = new StyledTable();
                var scripts = DB.DatabaseChangeScripts_GetChangeScripts(release.Application_Id, release.Release_Number);
                foreach (var item in scripts)
                {
                    table.Rows.Add(
                        new StyledTableRow(
                            new A(ChangeScriptPage.BuildUrl(release.Application_Id, item.Script_Id), item.Script_Name)
                            {
                                Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewPackages, applicationId: release.Application_Id)
                            },
                            new StyledTableCell()
                        )
                    );
                }

                if (!scripts.Any())
                    table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no change scripts for this release.") { ColumnSpan = 2 }));

                this.Controls.Add(new TitledContainer("SQL Scripts", table));
            }
        }
        /// <summary>
        /// Users who cannot manage releases see nothing here. Active releases get a cancel button
        /// and nothing else. For any other status, a purge button appears if the user holds
        /// PurgeReleases, which is checked without an application ID.
        /// </summary>
        private sealed class RestoreOrCancelBox : Div
        {
            public RestoreOrCancelBox(ReleaseModel model)
            {
                if (!model.CanManage)
                    return;

                var release = model.Release;

                if (release.ReleaseStatus_Name == ReleaseStatus.Active)
                {
                    this.Controls.Add(
                        new ActionButtonContainer(
                            new OpenModalButtonLink
                            {
                                Href = CancelReleasePage.BuildUrl(release.Release_Id),
                                InnerText = "Cancel Release " + release.Release_Name,
                                ModalHeight = 300,
                                Class = "button solid red"
                            }
                        )
                    );
                    return;
                }

                if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.PurgeReleases))
                {
                    this.Controls.Add(
                        new ActionButtonContainer(
                            new OpenModalButtonLink(PurgeReleasePage.BuildUrl(release.Release_Id), "Purge Release " + release.Release_Name)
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
