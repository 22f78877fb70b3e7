/*
 * Lists the ways to create an application: tiles for a blank application and a clone, each opening
 * a modal page, plus a templates section. When no templates source can be created, that section
 * becomes an info box; otherwise GetTemplates renders it. A nested modal page reads the package
 * name, version, title and sample flag from the query string and checks that the application name
 * is unique. On submit it queues an "Import Application" manual execution holding the serialized
 * settings, starts the dispatcher and redirects to the execution's progress page.
 * ApplicationTemplateBlock draws each tile as a modal link with an icon, a title and a
 * description.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Packages;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [PageTitle("Create New Application")]
    [CanonicalUrl("/administration/applications/create62")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Applications_Create)]
    internal sealed partial class CreateNewApplication62Page : BuildMasterSimplePage
    {
        /// <summary>
        /// Takes no arguments, so the URL comes only from the page type.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<CreateNewApplication62Page>();

        protected override async Task CreateChildControlsAsync()
        {
            ISimpleControl availableTemplatesControl;

            // A null result means no templates source is configured, so the section explains that
            // and links to the secure resources page instead of listing templates.
            var templateSource = await ProGetClient.TryCreateTemplatesSourceAsync();

            if (templateSource == null)
            {
                availableTemplatesControl = new TitledContainer("Application Templates",
                    InfoBox.Info(
                        new P("You don't have a ", new A(ListSecureResourcesPage.BuildUrl(), "Templates package source"), " configured. You won't be able to create templatized applications from Privobex's freely available template library, or use your own internal templates."),
                        new P("See the ", new A("https://docs.example/docs/buildmaster/administration/applications?utm_source=buildmaster&utm_medium=product&utm_campaign=bminternal6", "application templates documentation") { Target = "_blank" }, " to learn more about how reusable application templates.")
                    )
                );
            }
            else
            {
                // Rendering of the templates section is handed to GetTemplates through an
                // AjaxDelegateRenderer.
                availableTemplatesControl = new AjaxDelegateRenderer(GetTemplates);
            }

            MainContent.Add(
                new Controls.SimpleAdministrationBanner("Create New Application"),                
                new ContentContainer(
                    new TitledContainer("Standard", new Div(
                                    new ApplicationTemplateBlock(
                                        "Blank Application",
                                        "Create a new application with no pre-built templates.",
                                        CreateBlankApplicationPage.BuildUrl(),
                                        "/resources/images/layout/logo.svg"

                                    ),
                                    new ApplicationTemplateBlock(
                                        "Clone Application",
                                        "Create a clone of an existing application.",
                                        CloneApplicationPage.BuildUrl(),
                                        "/resources/images/layout/logo-clone.png"

                                    )
                                )
                    {
                        // This CSS class applies to the Div that holds the two standard tiles.
                        Class = "template-container"
                    }),

                availableTemplatesControl
                )
            );
        }

        /// <summary>
        /// Opens as a modal, and its inputs arrive only through the query-string properties below.
        /// </summary>
        [ModalPage]
        [CanonicalUrl("/administration/applications/create/from-template")]
        [PageTitle("Create Application From Template")]
        private sealed class CreateApplcationFromTemplatePage : BuildMasterSimplePage
        {
            [QueryStringArgument]
            public string PackageName { get; set; }
            [QueryStringArgument]
            public string PackageVersion { get; set; }
            [QueryStringArgument]
            public string PackageTitle { get; set; }
            /// <summary>
            /// Sets the page title to "Import Sample Application", labels the title field "Sample",
            /// and turns on ImportHistory for the import.
            /// </summary>
            [QueryStringArgument]
            public bool IsSample { get; set; }

            /// <summary>
            /// The Arg names match the property names above, so the query-string arguments built
            /// here line up with those properties.
            /// </summary>
            public static string BuildUrl(string packageName, string packageVersion, string packageTitle, bool isSample)
                => HttpArgumentProvider.BuildUrl<CreateNewApplication62Page.CreateApplcationFromTemplatePage>(Arg("PackageName", packageName), Arg("PackageVersion", packageVersion), Arg("PackageTitle", packageTitle), Arg("IsSample", isSample));

            protected override void CreateChildControls()
            {
                // Validation fails when ApplicationCache already holds the entered name, and the
                // message quotes that name.
                var txtApplicationName = new SimpleInput
                {
                    Required = true,
                    ServerValidate = val => ApplicationCache.GetApplication(val) == null
                        ? new ValidationResults(true)
                        : new ValidationResults(false, "The application \"" + val + "\" already exists.")
                };

                Select ddlRafts = new Select(from r in DB.Rafts_GetRafts() select new Option(r.Raft_Name, r.Raft_Name));

                if (IsSample)
                    this.Title = "Import Sample Application";

                MainContent.Add(
                    new SlimFormField((IsSample ? "Sample" : "Template") + " name:", PackageTitle ?? ""),
                    new SlimFormField("Package:", PackageName + " v" + PackageVersion),
                    new SlimFormField("Application name:", txtApplicationName),
                    new SlimFormField("Raft:", ddlRafts) { Visible = ddlRafts.Items.Count > 1 },

                    new ActionButtonContainer(
                            new PostBackButtonLink
                            {
                                InnerText = "Create Application",
                                ClickAsync = async () =>
                                {
                                    // The handler stops here when server validation fails, for
                                    // example on a duplicate name, and nothing is queued.
                                    if (!this.IsValid)
                                        return;

                                    // The templates source is ensured first, and only then is the
                                    // client created whose resource id goes on the execution.
                                    await ProGetClient.EnsureTemplatesSourceAsync();
                                    var client = await ProGetClient.TryCreateTemplatesSourceAsync();

                                    // Missing environments are always created during the import;
                                    // history is imported only for samples.
                                    var execution = new ImportApplicationExecution
                                    {
                                        PackageName = PackageName,
                                        PackageVersion = PackageVersion,
                                        PackageSourceId = client.PackageSourceData.ResourceInfo.Id,
                                        ApplicationName = txtApplicationName.Value.Trim(),
                                        RaftName = ddlRafts.SelectedValue,
                                        CreateMissingEnvironments = true,
                                        ImportHistory = IsSample
                                    };

                                    // The settings are saved as persisted-object XML on a manual
                                    // execution named "Import Application", and .Value unwraps its
                                    // id.
                                    int executionId = (await new Context(false).Executions_CreateManualExecutionAsync("Import Application", Persistence.SerializeToPersistedObjectXml(execution))).Value;

                                    // The dispatcher is asked to run only after the execution row
                                    // exists.
                                    ServiceUtil.RunExecuter("Execution Dispatcher");

                                    // The import runs as that execution and not in this request,
                                    // so the modal closes and the user goes to its in-progress
                                    // page.
                                    this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId, null));
                                }
                            },
                            new CloseModalButtonLink()
                        )
                    );
            }
        }

        /// <summary>
        /// Because the tile derives from ModalHyperLink, its Href opens in a modal.
        /// </summary>
        private sealed class ApplicationTemplateBlock : ModalHyperLink
        {
            public ApplicationTemplateBlock(string title, string description, string href, string iconUrl)
            {
                this.Classes.Add("application-template-block");
                this.Title = title;
                this.Description = description;
                this.Href = href;
                this.IconUrl = iconUrl;
            }

            public string Title { get; }
            public string Description { get; }
            public string IconUrl { get; }

            /// <summary>
            /// The children are added after base.Initialize, in the order icon, H3 title,
            /// description div; the title is also passed to Img.
            /// </summary>
            protected override void Initialize()
            {
                base.Initialize();

                this.Controls.Add(
                    new Img(this.IconUrl, this.Title) { Class = "package-icon" },
                    new H3(this.Title),
                    new Div(this.Description) { Class = "description" }
                );
            }
        }
    }
}
