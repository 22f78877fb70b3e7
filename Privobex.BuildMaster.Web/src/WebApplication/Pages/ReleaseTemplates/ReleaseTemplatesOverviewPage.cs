/*
 * Lists the release templates stored as raft items for one application or for the global (shared)
 * scope, and lets permitted users create or delete them. Each item is parsed on its own. An item
 * that fails to parse becomes an error row showing its name and a delete button, so one bad item
 * does not break the page. When an application has no default template, a warning offers an AJAX
 * action that writes one. Static helpers build the pipeline, variables and deployables cells for
 * each parsed template.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ReleaseTemplates
{
    [CanonicalUrl("/release-templates")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ARM_ViewReleaseTemplates)]
    [PageTitle("Release Templates")]
    [AllowGlobalAccess]
    internal sealed class ReleaseTemplatesOverviewPage : BuildMasterSimplePage, IApplicationHandler, ISecuredByApplication
    {
        public ApplicationId ApplicationId { get; set; }
        /// <summary>
        /// Optional query flag that switches an application-scoped page to the "Global (Shared)"
        /// tab.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public bool Global { get; set; }
        /// <summary>
        /// The Global flag is always added as an argument, so both tab URLs differ only in its
        /// value.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId = default, bool global = false) => BuildUrlBase<ReleaseTemplatesOverviewPage>(applicationId, Arg(nameof(Global), global));

        /// <summary>
        /// Exposes the page's application as an int? so security checks can be tied to that
        /// application.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.ApplicationId;

        protected override void CreateChildControls()
        {
            // Chooses the scope whose templates are listed. For example, application 5 with
            // Global=true lists global templates, and a global page lists global templates
            // whatever the flag says.
            var appIdInContext = this.ApplicationId.IsGlobal || this.Global ? ApplicationId.Global : this.ApplicationId;
            // The result is checked against the page's own application, not the chosen scope. It
            // controls the create links, the delete buttons and the warning.
            var canManage = User.CanPerformTask(BuildMasterSecuredTask.ARM_ManageReleaseTemplates, null, this.ApplicationId);
            // ToList runs the lazy Select while the source is still open. The result can then be
            // counted and enumerated several times when the controls are built.
            using (var source = new RaftItemSource(false))
            {
                var templates = source.GetItems(appIdInContext, RaftItemType.ReleaseTemplate).Select(
                    data =>
                    {
                        ReleaseTemplate release = null;
                        string error = null;
                        // A parse failure keeps only the exception message, which later becomes
                        // the tooltip on the error row.
                        try
                        {
                            release = ReleaseTemplate.LoadFromRaftItem(data).ReleaseTemplate;
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                        }

                        // Raw data is kept next to the parsed object, so the name and raft item id
                        // are still available when parsing failed.
                        return new { Data = data, Obj = release, Error = error };
                    }
                ).ToList();

                // The application/global tabs are hidden on a global page. The warning shows only
                // when the scope is an application, the user can manage templates, the application
                // config gives no default template name, and no item is named exactly "Default"
                // (ordinal, case-sensitive). Its button passes the scope's id to
                // CreateDefaultTemplate and refreshes the page when closed. When the legacy
                // Deployables setting is off, null is passed in place of that column's header and
                // cells.
                this.MainContent.Add(
                    new BuildMasterBanner(this.ApplicationId, this.Title) { { "Release Templates", BuildUrl(this.ApplicationId) } },
                    new ContentContainer(
                        new SolidTabs(
                            new Tab("Application", BuildUrl(this.ApplicationId), !this.Global),
                            new Tab("Global (Shared)", BuildUrl(this.ApplicationId, true), this.Global)
                        ) { Visible = !this.ApplicationId.IsGlobal },
                        new TitledContainer(
                            new TitledContainerHeading(
                                "All Release Templates",
                                new ActionButtonContainer(
                                    new ModalHyperLink(CreateReleaseTemplatePage.BuildUrl(appIdInContext), "create")
                                ) { Visible = canManage }
                            ),
                            new StyledTable(
                                new InfoBox(
                                    InfoBoxType.Warning,
                                    "There is no default release template, which means you will have to select the initial pipeline for each release, and you ",
                                    "won't be able to prompt for variables when creating or deploying builds. Learn more by reading the ",
                                    PrivobexDocsLink.ReleaseTemplates("Release Templates Documentation"), ".",
                                    new ActionButtonContainer(
                                        new ActionButtonLink(
                                            ActionHandlerDirective.CreateAsync(
                                                (int appId) => CreateDefaultTemplate(appId),
                                                appIdInContext.Id
                                            ),
                                            "Create Default Release Template"
                                        ) { RefreshOnClose = true }
                                    )
                                ) { Visible = !appIdInContext.IsGlobal && canManage && string.IsNullOrEmpty(ApplicationConfiguration.TryCreate(this.ApplicationId)?.DefaultReleaseTemplateName) && !templates.Any(t => t.Data.Name.Equals("Default", StringComparison.Ordinal)) },
                                new StyledTableHeaderRow("Name", "Pipeline", BuildMasterConfig.Legacy.Deployables ? "Deployables" : null, "Variable Templates", ""),
                                from t in templates
                                select t.Obj == null
                                ? new StyledTableRow(
                                        Privobex.Web.Controls.InfoBlock.Error(new Span(t.Data.Name) { Attributes = { { "title", "Error: " + t.Error } } }),
                                        "-",
                                        BuildMasterConfig.Legacy.Deployables ? "-" : null,
                                        "-",
                                        new ActionButtonContainer(new SmallDeleteButton { Href = DeleteReleaseTemplatePage.BuildUrl(t.Data.RaftItemId), Visible = canManage })
                                    )
                                : new StyledTableRow(
                                        new SimpleHtml.A(EditReleaseTemplatePage.BuildUrl(this.ApplicationId, t.Data.RaftItemId), t.Data.GetScopedName(appIdInContext)).ToSecuredLink(BuildMasterSecuredTask.ARM_ManageReleaseTemplates, appIdInContext),
                                        GetPipelineBlock(t.Obj, appIdInContext),
                                        BuildMasterConfig.Legacy.Deployables ? GetDeployablesList(t.Obj.Deployables) : null,
                                        GetVariablesList(t.Obj),
                                        new ActionButtonContainer(new SmallDeleteButton { Href = DeleteReleaseTemplatePage.BuildUrl(t.Data.RaftItemId), Visible = canManage })
                                    ),
                                new StyledTableRow(
                                    new StyledTableCell("There are no release templates.") { ColumnSpan = 4 }
                                )
                                {
                                    // The empty-state row counts every item, including ones that
                                    // failed to parse, so it shows only when the source returned
                                    // nothing.
                                    Visible = templates.Count == 0
                                }
                            )
                        ),
                        new ActionButtonContainer(
                            new OpenModalButtonLink(CreateReleaseTemplatePage.BuildUrl(appIdInContext), "Create Release Template")
                        ) { Visible = canManage }
                    )
                );
            }
        }

        /// <summary>
        /// Called through the action link built in CreateChildControls. It takes a plain int
        /// because the action directive passes only the id.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod]
        private static async Task CreateDefaultTemplate(int appId)
        {
            // The name comes from the application's configured default template name, with
            // "Default" passed to AH.CoalesceString as the alternative.
            string name = AH.CoalesceString(ApplicationConfiguration.TryCreate(appId)?.DefaultReleaseTemplateName, "Default");
            // Takes the first pipeline of the application and uses its name as the template's
            // pipeline.
            var pipeline = PipelineCache.GetApplicationPipelines((ApplicationId)appId, false, false).FirstOrDefault();

            // The template is stored as indented JSON under the chosen name, in the application's
            // scope.
            await RaftItems.WriteItemAsync(
                RaftItemType.ReleaseTemplate,
                appId,
                name,
                Newtonsoft.Json.JsonConvert.SerializeObject(new ReleaseTemplate { Name = name, Pipeline = pipeline.Name ?? "Release" }, Newtonsoft.Json.Formatting.Indented)
            );
        }

        /// <summary>
        /// Resolves the template's pipeline name to a pipeline raft item in the given scope.
        /// </summary>
        private static object GetPipelineBlock(ReleaseTemplate obj, ApplicationId applicationId)
        {
            var raftItemId = RaftItemId.TryParse(RaftItemType.Pipeline, applicationId, obj.Pipeline);
            // If the name cannot be parsed into an id, the cell is left empty rather than linking
            // to nothing.
            if (raftItemId == null)
            {
                return new LiteralHtml();
            }
            return new PipelineHyperlink(raftItemId);
        }

        private static object GetVariablesList(ReleaseTemplate obj)
        {
            // The groups appear in a fixed order, Release, Build, then Deployment, each with its
            // own heading.
            var variableLists = new[]
            {
                new { Heading = "Release", Vars = obj.ReleaseVariables },
                new { Heading = "Build", Vars = obj.BuildVariables },
                new { Heading = "Deployment", Vars = obj.DeploymentVariables }
            };

            // Each variable is shown as "$" plus its name, followed by Util.ConcatNE of "=" and
            // its initial value.
            return new Ul(
                variableLists.Select(
                    r => new Li(
                        new B(r.Heading + ":"),
                        r.Vars.Select(
                            v => new Div(
                                new Span("$" + v.Name), Util.ConcatNE("=", v.InitialValue)
                            )
                        )
                    )
                    {
                        // Empty groups are hidden. For example, two release variables and no
                        // others give one "Release:" item holding two lines.
                        Visible = r.Vars.Count > 0
                    }
                ),
                new Li("(none)") { Visible = variableLists.All(r => r.Vars.Count == 0) }
            );
        }

        private static object GetDeployablesList(System.Collections.Generic.IList<ReleaseDeployableTemplate> deployables)
        {
            // Each entry is the deployable's name followed by Util.ConcatNE of " (", its
            // referenced release number, and ")".
            var deployableStrings = from d in deployables
                                    select d.Name + Util.ConcatNE(" (", d.ReferencedReleaseNumber, ")");

            // "(none)" is shown only for an empty list. Otherwise there is one item per
            // deployable, in the order of the input list.
            return new Ul(
                deployableStrings.Select(r => new Li(r)),
                new Li("(none)") { Visible = deployables.Count == 0 }
            );
        }
    }
}
