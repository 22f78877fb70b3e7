/*
 * Serves one modal page that both creates a release and edits an existing one, picking the mode by
 * whether ReleaseNumber is in the query string. CreateChildControls opens a DB.Context, loads the
 * application, its releases and its existing release templates, works out which template applies,
 * and closes the context. It then builds form controls, prefilled either from the template and a
 * suggested next release number (create) or from the stored release (edit). The continue button's
 * handler either creates the release and sets its deployables, or updates it and optionally
 * restores Active status, then returns to a local ReturnUrl or closes the modal. Picking a
 * template reloads the page with ReleaseTemplateId in the URL, so every template-dependent control
 * is rebuilt from the query string.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Pipelines;
using Privobex.Documentation;
using Privobex.Extensibility.ListVariableSources;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    /// <summary>
    /// Users need the ManageReleases task to open the page. The "Create Release" title set here is
    /// replaced in edit mode once the release is loaded.
    /// </summary>
    [ModalPage(MinimumWidth = 750, MinimumHeight = 500)]
    [CanonicalUrl("/releases/edit")]
    [Tag("releases")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageReleases)]
    [PageTitle("Create Release")]
    internal sealed class CreateOrEditReleasePage : BuildMasterSimplePage, IScopedByApplication
    {
        /// <summary>
        /// Required, and scopes every query and API call the page makes.
        /// </summary>
        [QueryStringArgument]
        public int ApplicationId { get; set; }
        /// <summary>
        /// Null means create mode. Any value means edit mode, and GetReleaseInfo throws if no such
        /// release exists.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }
        /// <summary>
        /// Holds a position, counting from 1, in the name-sorted template list rather than a stored
        /// id. The value 0 from the "(none)" option matches no template.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ReleaseTemplateId { get; set; }

        /// <summary>
        /// Exposes the required id through the nullable member of IScopedByApplication.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.ApplicationId;

        public static string BuildUrl(int applicationId, string releaseNumber = null, string returnUrl = null)
        {
            // Arguments passed as null are still handed to Arg; the page treats a missing
            // ReleaseNumber as create mode.
            return HttpArgumentProvider.BuildUrl<CreateOrEditReleasePage>(Arg("ApplicationId", applicationId), Arg("ReleaseNumber", releaseNumber), Arg("ReturnUrl", returnUrl));
        }
        public static string BuildUrl(int applicationId, int releaseTemplateId, string releaseNumber = null)
        {
            // Used by the template dropdown to reload the page. This overload takes no ReturnUrl,
            // so none is carried into the reloaded page.
            return HttpArgumentProvider.BuildUrl<CreateOrEditReleasePage>(Arg("ApplicationId", applicationId), Arg("ReleaseNumber", releaseNumber), Arg("ReleaseTemplateId", releaseTemplateId));
        }

        protected override void CreateChildControls()
        {
            // These are declared outside the using block so they outlive the database context and
            // can be used when building the controls.
            Releases_Slim release;
            Applications_Extended application;
            System.Collections.Generic.IList<Releases_Slim> releases;
            System.Collections.Generic.List<(int ReleaseTemplate_Id, string ReleaseTemplate_Name, RaftItemLoadResults Item)> templates;
            ReleaseTemplate template;

            using (var db = new DB.Context())
            {
                application = DB.Applications_GetApplication(this.ApplicationId);
                // Holds all of the application's releases. They feed the next-number suggestion
                // and the active-release check.
                releases = DB.Releases_GetReleasesSlim(this.ApplicationId, null, null);
                // The application's release templates (raft items), numbered from 1 in name order.
                templates = RaftItems.GetItems(this.ApplicationId, RaftItemType.ReleaseTemplate).Where(t => t.Exists).OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase).Select((t, i) => (i + 1, t.Name, t)).ToList();

                // get release info from the release table
                release = this.GetReleaseInfo(db);

                // if we have only one release template, but don't specify one, then use it
                if (!this.ReleaseTemplateId.HasValue)
                {
                    // Only in create mode is a lone template picked automatically. In edit mode
                    // the template is matched by the name stored on the release.
                    if (release == null && templates.Count == 1)
                    {
                        this.ReleaseTemplateId = templates.First().ReleaseTemplate_Id;
                    }
                    else if (!string.IsNullOrEmpty(release?.ReleaseTemplate_Name))
                    {
                        // or if we have a release template name stored in the target release, 
                        // then use the matching template
                        var match = templates.FirstOrDefault(t => string.Equals(t.ReleaseTemplate_Name, release.ReleaseTemplate_Name, StringComparison.OrdinalIgnoreCase));
                        // If no template has the stored name, match is the default tuple, so the
                        // id becomes 0 and no template is used.
                        this.ReleaseTemplateId = match.ReleaseTemplate_Id;
                    }
                }

                // get the configured release template if applicable
                var templateConfig = templates.FirstOrDefault(t => t.ReleaseTemplate_Id == this.ReleaseTemplateId);
                // Item is null when nothing matched, for example for id 0, so template stays null
                // and the template-driven controls fall back to empty defaults.
                template = templateConfig.Item != null
                    ? ReleaseTemplate.LoadFromRaftItem(templateConfig.Item).ReleaseTemplate
                    : null;
            }

            // The suggestion starts from the release with the highest Release_Sequence. With no
            // releases, null is passed along with the application's numbering scheme.
            var releaseNumber = Privobex.BuildMaster.API.Releases.GetNextReleaseNumber(
                releases.OrderByDescending(r => r.Release_Sequence).Select(r => r.Release_Number).FirstOrDefault(),
                application.ReleaseNumber_Scheme_Name
            );

            var activeReleases = releases.Where(r => r.ReleaseStatus_Name == ReleaseStatus.Active).ToList();
            // An active release is reported only when exactly one exists. With zero, or two or
            // more, activeRelease is null and its info box stays hidden.
            var activeRelease = activeReleases.Count == 1 ? activeReleases[0] : null;

            // With no pipelines, the continue button is hidden and an error box links to the
            // pipelines page instead.
            var hasPipelines = PipelineCache.GetPipelinesAccessibleToApplication(this.ApplicationId).Any();

            var txtReleaseNumber = new ValidatingTextBox
            {
                Text = releaseNumber,
                Required = true
            };

            // Leaving this blank means the release number doubles as the name. Edit mode blanks it
            // again when the two match.
            var txtReleaseName = new ValidatingTextBox
            {
                DefaultText = "Use release number"
            };

            // Preselects the template's pipeline when it parses. Later steps overwrite this with
            // the first listed release's pipeline (create mode, no template) or with the release's
            // own pipeline (edit mode).
            var txtPipeline = new PipelinePicker(this.ApplicationId, RaftItemId.TryParse(RaftItemType.Pipeline, this.ApplicationId, template?.Pipeline));

            var txtTargetDate = new DatePicker();

            var chkRestoreActive = new SimpleCheckBox
            {
                Text = "Restore this release to Active status"
            };

            var btnContinue = new PostBackButtonLink
            {
                InnerText = "Create Release",
                Visible = hasPipelines
            };

            var ctlReleaseDeployables = template != null
                ? new ReleaseDeployablesPicker(this.ApplicationId, template)
                : new ReleaseDeployablesPicker(this.ApplicationId, null);

            var btnRejectActiveBuilds = new PostBackButtonLink
            {
                InnerText = "Reject Active Builds",
                Class = "button solid"
            };
            // Rejects every active build of the release being edited, then reloads the same URL so
            // the page is rebuilt with the warning and picker state recomputed.
            btnRejectActiveBuilds.Click += (s, e) =>
            {
                foreach (var b in DB.Builds_GetBuilds(this.ApplicationId, this.ReleaseNumber, BuildStatus.Active, null))
                    DB.Builds_RejectBuild(b.Build_Id);

                // Refresh the page; If the pipeline validator produced an error message on this page,
                // it will hide unless we refresh.
                this.Context.Response.Redirect(this.Context.Request.Url.ToString());
            };

            // Prepends "(none)" with value 0 and marks the entry whose position equals
            // ReleaseTemplateId as selected.
            var ddlTemplates = new PossiblyNonRubbishSelectList(
                new[] { new SelectListItem("(none)", "0") }.Concat(
                    from t in templates
                    select new SelectListItem(
                        t.ReleaseTemplate_Name,
                        t.ReleaseTemplate_Id.ToString(),
                        t.ReleaseTemplate_Id == this.ReleaseTemplateId
                        )
                    ),
                this.ReleaseTemplateId
                )
            {
                // Makes a change of selection post back at once so the handler below runs.
                AutoPostBack = true
            };
            ddlTemplates.SelectedRubbishValueChanged += (s, e) =>
            {
                // Reloads with the chosen template while keeping ReleaseNumber. Choosing "(none)"
                // passes 0, which stops an edit page from falling back to the release's stored
                // template name, because ReleaseTemplateId then has a value.
                this.RedirectAndCompleteRequest(BuildUrl(this.ApplicationId, int.Parse(ddlTemplates.SelectedValue), this.ReleaseNumber));
            };

            // Without a template there are no release variables to prompt for.
            var ctlVariables = new VariablesPrompt(
                template?.ReleaseVariables ?? new System.Collections.Generic.List<TemplateVariable>(),
                new ValueEnumerationContext(this.ApplicationId)
            );

            // Stays hidden unless an edited release has active builds.
            var ctlWarning = new InfoBox(InfoBoxType.Warning, new P("There are active builds for this release, and changing the release's pipeline will change the pipeline that those active builds are using. You may want to reject all active builds first."), new ActionButtonContainer(btnRejectActiveBuilds))
            {
                Visible = false
            };

            if (release == null)
            {
                if (template == null)
                {
                    // Asks for at most one release and uses its pipeline as the default when
                    // neither a template nor an edited release supplies one.
                    var pipelines = DB.Releases_GetReleasesSlim(this.ApplicationId, null, 1).FirstOrDefault();
                    if (pipelines != null)
                        txtPipeline.SelectedValue = pipelines.Pipeline_Name;
                }
            }
            else
            {
                this.Title = "Edit Release " + release.Release_Name;
                btnContinue.InnerText = "Save";
                // Example: number "2.1" with name "2.1" gives an empty box, so the "Use release
                // number" default shows. Name "Spring" with number "2.1" stays "Spring".
                txtReleaseName.Text = release.Release_Name.Equals(release.Release_Number) ? string.Empty : release.Release_Name;
                txtPipeline.SelectedValue = release.Pipeline_Name;
                txtTargetDate.Value = release.Target_Date;

                // A limit of one is enough to learn whether any active build exists. If one does,
                // the pipeline picker is locked and the warning shown.
                var currentActiveBuilds = DB.Builds_GetBuilds(this.ApplicationId, this.ReleaseNumber, BuildStatus.Active, 1).Any();
                ctlWarning.Visible = currentActiveBuilds;
                txtPipeline.Enabled = !currentActiveBuilds;
            }

            btnContinue.Click += (s, e) =>
            {
                // Uses the same mode test as the page setup, so a missing ReleaseNumber always
                // creates.
                if (string.IsNullOrWhiteSpace(this.ReleaseNumber))
                {
                    // Creates the release and keeps the number it returns, so deployables and the
                    // overview link refer to the created release.
                    var number = Privobex.BuildMaster.API.Releases.CreateRelease(
                        this.ApplicationId,
                        txtPipeline.SelectedValue,
                        txtReleaseNumber.Text.Trim(),
                        txtReleaseName.Text.Trim(),
                        ctlVariables.Variables
                        );
                    Privobex.BuildMaster.API.Releases.UpdateReleaseDeployables(this.ApplicationId, number, ctlReleaseDeployables.GetReleaseDeployables());

                    // Follows ReturnUrl only when WUtil.IsLocalUrl accepts it. Otherwise the modal
                    // closes and shows the new release's overview, found by looking up its id.
                    if (!string.IsNullOrEmpty(this.ReturnUrl) && WUtil.IsLocalUrl(this.ReturnUrl))
                    {
                        this.Context.Response.Redirect(this.ReturnUrl);
                    }
                    else
                    {
                        this.CloseModalWindow(ReleaseOverviewPage.BuildUrl(this.ApplicationId, DB.Context.Default.Releases_GetReleaseSlim(this.ApplicationId, number).Release_Id));
                    }
                }
                else
                {
                    // Edit mode sends only pipeline, name and target date. Number, variables and
                    // deployables are not changed here.
                    Privobex.BuildMaster.API.Releases.UpdateRelease(
                        this.ApplicationId,
                        this.ReleaseNumber,
                        txtPipeline.SelectedValue,
                        txtReleaseName.Text.Trim(),
                        txtTargetDate.Value);
                    // Only admins ever see this box, and only for Deployed releases.
                    if (chkRestoreActive.Checked)
                    {
                        DB.AdminEdit_UpdateReleaseStatus(this.ApplicationId, this.ReleaseNumber, ReleaseStatus.Active);
                    }

                    // The inverse of the create branch's test: without a usable local ReturnUrl
                    // the modal just closes.
                    if (string.IsNullOrEmpty(this.ReturnUrl) || !WUtil.IsLocalUrl(this.ReturnUrl))
                    {
                        this.CloseModalWindow();
                    }
                    else
                    {
                        this.Context.Response.Redirect(this.ReturnUrl);
                    }
                }
            };

            // The template field is shown only when some template exists, unless the single one is
            // named "Default". Number, deployables and variables appear only in create mode, and
            // the target date only in edit mode.
            this.MainContent.Add(
                new InfoBox(
                    new P(
                        "There are no global pipelines and no application-specific pipelines in the system. Visit the ",
                        new A(ApplicationPipelinesOverviewPage.BuildUrl(this.ApplicationId), "Pipelines Overview Page") { Target = "_parent" },
                        " page to create one."
                        ))
                {
                    // The pipelines error box is shown exactly when the continue button is hidden.
                    BoxType = InfoBoxType.Error,
                    Visible = !hasPipelines
                },
                new InfoBox(
                    new P(
                        "There is already an active release (" + activeRelease?.Release_Name + ") for this application. To create a ",
                        "build for that release, visit the ", new A(CreateBuildPage.BuildUrl(this.ApplicationId, activeRelease?.Release_Number), "Create Build"), " page."
                        ))
                {
                    // Shown only when creating, and only when a single active release was found
                    // above.
                    BoxType = InfoBoxType.Information,
                    Visible = this.ReleaseNumber == null && activeRelease != null
                },
                new SlimFormField("Release template:", ddlTemplates)
                {
                    Visible = templates.Count > 0 && (templates.Count > 1 || !string.Equals(templates[0].ReleaseTemplate_Name, "Default", StringComparison.OrdinalIgnoreCase))
                },
                new SlimFormField("Release number:", txtReleaseNumber)
                {
                    Visible = this.ReleaseNumber == null
                },
                new SlimFormField("Release name:", txtReleaseName)
                {
                    HelpText = "A release name is optional and if entered, it will replace all instances of the Release Number in the UI."
                },
                new SlimFormField("Pipeline:", txtPipeline, ctlWarning),
                new SlimFormField("Target date:", txtTargetDate)
                {
                    Visible = this.ReleaseNumber != null,
                    HelpText = "An optional estimated date as to when the release will be fully deployed to the final environment."
                },
                new SlimFormField("Restore active:", chkRestoreActive)
                {
                    Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.AdminReleases, null, null, null, null)
                        && release?.ReleaseStatus_Name == ReleaseStatus.Deployed,
                    HelpText = "Administrators may restore release status of Deployed releases."
                },
                new SlimFormField("Deployables:", ctlReleaseDeployables)
                {
                    Visible = this.ReleaseNumber == null && BuildMasterConfig.Legacy.Deployables
                },
                new SlimFormField("Variables:", ctlVariables)
                {
                    Visible = this.ReleaseNumber == null && ctlVariables.HasVariables
                },
                new ActionButtonContainer(btnContinue, new CloseModalButtonLink())
            );
        }
        /// <summary>
        /// Returns null in create mode. In edit mode it throws InvalidOperationException for an
        /// unknown number, which stops the page from building instead of showing a create form.
        /// </summary>
        private Releases_Slim GetReleaseInfo(DB.Context db)
        {
            if (this.ReleaseNumber == null)
                return null;

            var release = db.Releases_GetReleaseSlim(this.ApplicationId, this.ReleaseNumber);
            if (release == null)
                throw new InvalidOperationException("Release " + this.ReleaseNumber + " does not exist.");

            return release;
        }
    }
}
