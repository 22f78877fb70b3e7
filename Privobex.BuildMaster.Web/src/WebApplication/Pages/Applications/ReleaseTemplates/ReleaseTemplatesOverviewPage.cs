/*
 * Lists an application's release templates in a table, showing for each one its pipeline, its
 * variables by category and, when legacy deployables are enabled, its deployables. Each stored
 * configuration is deserialized once up front. A template that fails to parse is still listed,
 * marked as an error with the exception message as a tooltip, and keeps its delete action. Users
 * who may manage templates also get create and delete actions. When no template is named exactly
 * "Default", they also see an information box whose button calls CreateDefaultTemplate over AJAX
 * and refreshes the page afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;


namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ReleaseTemplates
{
    [ApplicationCanonicalUrl("/release-templates")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewReleases)]
    [PageTitle("Release Templates")]
    internal sealed class ReleaseTemplatesOverviewPage : ApplicationSimplePageBase
    {
        public static string BuildUrl(int applicationId) => BuildBaseUrl<ReleaseTemplatesOverviewPage>(applicationId);

        protected override void CreateChildControls()
        {
            // This permission is computed once and reused for the visibility of every create,
            // delete and default-template control.
            var canManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageReleaseTemplates, applicationId: this.ApplicationId);

            // ToList materializes the results once, so the empty check, the "Default" check and
            // the row generation do not each re-run the deserialization.
            var templates = DB.ReleaseTemplates_GetTemplates(this.ApplicationId).Select(
                data =>
                {
                    ReleaseTemplate template = null;
                    string parseError = null;

                    // A parse failure is captured per template instead of failing the whole page.
                    // In that case Obj stays null and Error holds the exception message.
                    try
                    {
                        template = (ReleaseTemplate)Persistence.DeserializeFromPersistedObjectXml(data.ReleaseTemplate_Configuration);
                    }
                    catch (Exception ex)
                    {
                        parseError = ex.Message;
                    }

                    return new { Data = data, Obj = template, Error = parseError};
                }
            ).ToList();

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title)
                {
                    {
                        "Releases", 
                        Pages.Applications.Releases.ApplicationReleasesOverviewPage.BuildUrl(this.ApplicationId)
                    }
                },
                new ContentContainer(
                    new Pages.Applications.Releases.ReleaseTabs(
                        Pages.Applications.Releases.ReleaseTabs.SelectedTab.ReleaseTemplates,
                        this.ApplicationId
                    ),
                    new TitledContainer(
                        new TitledContainerHeading("All Release Templates", actions: new ActionButtonContainer(new A(EditReleaseTemplatePage.BuildUrl(this.ApplicationId, null), "create")) { Visible = canManage }),
                        new StyledTable(
                            new InfoBox(
                                InfoBoxType.Information,
                                "There is no default release template, which means you will have to select the initial pipeline for each release, and you ",
                                "won't be able to prompt for variables when creating or deploying builds. Learn more by reading the ",
                                new A("https://docs.example/docs/buildmaster/releases/templates?utm_source=buildmaster&utm_medium=product&utm_campaign=bminternal6", "release templates documentation") { Target = "_blank" },
                                ".",
                                new ActionButtonContainer(new ActionButtonLink(ActionHandlerDirective.CreateAsync(CreateDefaultTemplate, this.ApplicationId), "Create Default Release Template") { RefreshOnClose = true })
                            )
                            {
                                // The match is ordinal and case-sensitive, so a template named
                                // "default" does not hide the box.
                                Visible = canManage && !templates.Any(t => t.Data.ReleaseTemplate_Name.Equals("Default", StringComparison.Ordinal))
                            },
                            new StyledTableHeaderRow("Name", "Pipeline", BuildMasterConfig.Legacy.Deployables ? "Deployables" : null, "Variable Templates", string.Empty),
                            (from t in templates
                             select t.Obj == null
                             ? new StyledTableRow(
                                InfoBlock.Error(new Span(t.Data.ReleaseTemplate_Name) { Attributes = { { "title", "Error: " + t.Error } } }),
                                "-",
                                BuildMasterConfig.Legacy.Deployables ? "-" : null,
                                "-",
                                new ActionButtonContainer(new SmallDeleteButton { Href = DeleteReleaseTemplatePage.BuildUrl(t.Data.ReleaseTemplate_Id), Visible = canManage })
                            )
                             : new StyledTableRow(
                                new SecuredLink
                                {
                                    ApplicationId = ApplicationId,
                                    Tasks = new[] { BuildMasterSecuredTask.ManageReleaseTemplates },
                                    NavigateUrl = EditReleaseTemplatePage.BuildUrl(ApplicationId, t.Data.ReleaseTemplate_Id),
                                    Text = t.Data.ReleaseTemplate_Name
                                },
                                GetPipelineBlock(t.Obj, this.ApplicationId),
                                BuildMasterConfig.Legacy.Deployables ? GetDeployablesList(t.Obj.Deployables) : null,
                                GetVariablesList(t.Obj),
                                new ActionButtonContainer(new SmallDeleteButton { Href = DeleteReleaseTemplatePage.BuildUrl(t.Data.ReleaseTemplate_Id), Visible = canManage })
                            )
                            ),
                            new StyledTableRow(new StyledTableCell("There are no release templates.") { ColumnSpan = 4 }) { Visible = templates.Count == 0 }
                        )
                    ),
                    new ActionButtonContainer(
                        new ButtonLink(EditReleaseTemplatePage.BuildUrl(this.ApplicationId, null), "Create Release Template")
                    ) { Visible = canManage }
                )
            );
        }
        /// <summary>
        /// Creates a template named "Default" whose pipeline is the application's first pipeline.
        /// If there is none, it uses the first pipeline returned by the query with a null
        /// application id, and "Release" if that query also returns nothing.
        /// </summary>
        [AjaxMethod]
        private static async Task CreateDefaultTemplate(int appId)
        {
            Privobex.BuildMaster.Data.Tables.Pipelines pl;
            using (var context = new DB.Context())
            {
                pl = (await context.Pipelines_GetPipelinesAsync(appId)).FirstOrDefault();
                if (pl == null)
                    pl = (await context.Pipelines_GetPipelinesAsync(null)).FirstOrDefault();
            }

            // The save runs in a second context, opened after the lookup context has been
            // disposed.
            using (var context2 = new DB.Context())
            {
                _ = await context2.ReleaseTemplates_CreateOrUpdateTemplateAsync(
                    applicationId: appId,
                    name: "Default",
                    template: Persistence.SerializeToPersistedObjectXml(new ReleaseTemplate
                    {
                        Name = "Default",
                        Pipeline = pl?.Pipeline_Name ?? "Release"
                    })
                );
            }
        }
        /// <summary>
        /// Looks up the template's pipeline by name within the application. If none is found, it
        /// shows the pipeline name as an error block with a "Pipeline not found." tooltip instead
        /// of throwing.
        /// </summary>
        private static object GetPipelineBlock(ReleaseTemplate obj, int applicationId)
        {
            var pl = Pipelines.Pipeline.Find(obj.Pipeline, applicationId: applicationId);
            if (pl == null)
                return new InfoBlock(obj.Pipeline) { BlockType = InfoBlockType.Error, Attributes = { { "title", "Pipeline not found." } } };

            // The block is drawn from the found pipeline's own stored configuration, deserialized
            // here.
            return new Controls.PipelineBlock((Pipelines.Pipeline)Persistence.DeserializeFromPersistedObjectXml(pl.Pipeline_Configuration), pl);
        }

        /// <summary>
        /// Groups the variables into Release, Build and Deployment list items, each listing "$"
        /// plus the variable name with its initial value combined by ConcatNE. A category with no
        /// variables has its item hidden. A single "(none)" item appears only when all three
        /// categories are empty, so a template with only build variables shows just the Build item
        /// and no "(none)".
        /// </summary>
        private static object GetVariablesList(ReleaseTemplate obj)
        {
            var showUl = new[]
            {
                new
                {
                    Heading = "Release",
                    Vars = obj.ReleaseVariables
                },
                new
                {
                    Heading = "Build",
                    Vars = obj.BuildVariables
                },
                new
                {
                    Heading = "Deployment",
                    Vars = obj.DeploymentVariables
                }
            };

            return new Ul(
                from r in showUl
                select new Li(
                    new B(r.Heading + ":"),
                    from v in r.Vars
                    select new Div(
                        new Span("$" + v.Name),
                        Util.ConcatNE("=", v.InitialValue)
                    )
                )
                {
                    Visible = r.Vars.Count > 0
                },
                new Li("(none)")
                {
                    Visible = showUl.All(r => r.Vars.Count == 0)
                }
            );
        }
        /// <summary>
        /// Lists each deployable's name followed by ConcatNE of " (", its referenced release number
        /// and ")". An empty list renders only a visible "(none)" item.
        /// </summary>
        private static object GetDeployablesList(IList<ReleaseDeployableTemplate> deployables)
        {
            var output = from d in deployables
                         select d.Name + Util.ConcatNE(" (", d.ReferencedReleaseNumber, ")");

            return new Ul(
                from r in output
                select new Li(r),
                new Li("(none)")
                {
                    Visible = deployables.Count == 0
                }
            );
        }
    }
}
