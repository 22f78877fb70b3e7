/*
 * Three modal pages nested in the overview page support the getting-started checklist, and each
 * builds its own URL through HttpArgumentProvider. The book page records in onboarding config that
 * the book step was seen, then either closes at once or shows the book details. The tutorial page
 * checks the entered name and picks a compatible version of the tutorial package from the
 * templates source. It then stores the name in onboarding config, queues an import execution, runs
 * the dispatcher and moves to the live execution page. The first-application page only shows where
 * to create an application. The checklist reads the onboarding values these pages write to decide
 * which boxes to show.
 */
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Packages;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Serialization;
using Privobex.Web.Forms;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    partial class BuildMasterOverviewPage
    {
        /// <summary>
        /// The checklist opens this page from three places: the "No thanks" button (Close true),
        /// the "Get My Free Copy..." button and the chapter link (both Close false).
        /// </summary>
        [ModalPage]
        [CanonicalUrl("/homepage/free-book")]
        [PageTitle("How to Win at CI/CD and Influence Leaders")]
        private sealed class FreeBookInfoPage : BuildMasterSimplePage
        {
            /// <summary>
            /// The flag is written as the "Close" argument, which the Close property below reads
            /// back from the query string.
            /// </summary>
            public static string BuildUrl(bool close) => HttpArgumentProvider.BuildUrl<BuildMasterOverviewPage.FreeBookInfoPage>(Arg("Close", close));

            /// <summary>
            /// When true, the page renders nothing and closes as soon as it is built.
            /// </summary>
            [QueryStringArgument]
            public bool Close { get; set; }

            /// <summary>
            /// The flag is set before the Close check. Both "No thanks" and "Get My Free Copy"
            /// therefore mark the book step as done.
            /// </summary>
            protected override void CreateChildControls()
            {
                BuildMasterConfig.Onboarding.FreeBookModalOpened = true;

                // The checklist's book buttons use RefreshOnClose, so closing here reloads the
                // checklist and the book step then shows as done.
                if (this.Close)
                {
                    this.CloseModalWindow();
                    // Returning here keeps the modal's content empty, because the window is
                    // already closing.
                    return;
                }

                // The book link opens in a new browser tab, so the modal stays open until the user
                // closes it. The flag was already set above, so closing without clicking still
                // counts as done.
                this.MainContent.Add(
                    new H2("Want to learn how to succeed with BuildMaster?"),
                    new P("Privobex's founder and CEO, Pat Morgan, wrote the book on adopting CI/CD in organizations. ",
                            "While this book isn't a BuildMaster training guide per se, it will help you learn how to use BuildMaster to setup a CI/CD pipeline ",
                            "and demonstrate to stakeholders that your automation efforts have real value and are worth the investment. "),
                    new H2("How can I get a free copy?"),
                    new P(
                        new ButtonLink("https://vendor.example/support/resources/ebooks/win-cicd-influence-leaders?utm_source=buildmaster&utm_medium=product&utm_campaign=buildmaster6", "Get my free copy at vendor.example.") { Target = "_blank" }
                    ),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
            }
        }

        /// <summary>
        /// This page is opened from the checklist's tutorial to-do box, which shows only while no
        /// application exists yet.
        /// </summary>
        [ModalPage]
        [CanonicalUrl("/homepage/import-tutorial-application")]
        [PageTitle("Create Tutorial Application")]
        private sealed class ImportTutorialApplicationPage : BuildMasterSimplePage
        {
            /// <summary>
            /// The page takes no arguments; the default name is set on the input.
            /// </summary>
            public static string BuildUrl() => HttpArgumentProvider.BuildUrl<BuildMasterOverviewPage.ImportTutorialApplicationPage>();

            protected override void CreateChildControls()
            {
                // Server validation rejects any name that already exists as an application. The
                // check uses the value as entered, while the import uses the trimmed value.
                var txtApplicationName = new SimpleInput
                {
                    Value = "ProfitCalc Tutorial",
                    Required = true,
                    ServerValidate = val => ApplicationCache.GetApplication(val) == null
                        ? new ValidationResults(true)
                        : new ValidationResults(false, "The application \"" + val + "\" already exists.")
                };

                // The form field holds the name input, whose validation feeds the IsValid check in
                // the click handler.
                this.MainContent.Add(
                    new InfoBox(InfoBoxType.Information,
                        new P("This will create the \"ProfitCalc Tutorial\" application in your instance of BuildMaster. "),
                        new P("Note that you can recreate or delete this sample at any time, so explore away!")
                    ),
                    new SlimFormField("Application name:", txtApplicationName)
                    {
                    },
                    new ActionButtonContainer(
                        new PostBackButtonLink()
                        {
                            InnerText = "Create Tutorial Application",
                            ClickAsync = async () =>
                            {
                                // The import starts only after validation passes.
                                if (!this.IsValid)
                                    return;

                                // The templates source is ensured before a client is created for
                                // it. That client supplies both the feed listed below and the
                                // source id saved in the import config.
                                await ProGetClient.EnsureTemplatesSourceAsync();
                                var srcClient = await ProGetClient.TryCreateTemplatesSourceAsync();

                                // This id and the PackageName in the config below are separate
                                // literals for the same package, so they must be changed together.
                                var upackId = new Privobex.UPack.UniversalPackageId("Tutorials.ProfitCalc");

                                // All published versions of the tutorial package are listed, and
                                // the filter below picks among them.
                                var templates = await srcClient.UpackFeed.ListPackageVersionsAsync(upackId, false);
                                // Picks the highest tutorial version whose major version equals
                                // the supported one and whose minor version is no newer. For
                                // example, if 2.3 is supported, 2.1 qualifies but 2.4 and 3.0 do
                                // not.
                                var latest = templates
                                    .Where(packageVersion => packageVersion.Version.Major == Applications.ExportTemplatePage.AppTemplatCompatVersionMaj
                                        && packageVersion.Version.Minor <= Applications.ExportTemplatePage.AppTemplatCompatVersionMin)
                                    .OrderByDescending(packageVersion => packageVersion.Version)
                                    .Select(packageVersion => packageVersion.Version)
                                    .FirstOrDefault();
                                // When no compatible version exists, the click returns and the
                                // modal stays open with nothing changed.
                                if (latest == null)
                                    return;

                                // The import creates any environments the tutorial needs that are
                                // missing and brings in its history. PackageVersion is the chosen
                                // version as a string.
                                var config = new ImportApplicationExecution
                                {
                                    ApplicationName = txtApplicationName.Value.Trim(),
                                    CreateMissingEnvironments = true,
                                    ImportHistory = true,
                                    PackageName = "Tutorials.ProfitCalc",
                                    PackageSourceId = srcClient.PackageSourceData.ResourceInfo.Id,
                                    PackageVersion = latest.ToString()
                                };

                                // The name is saved before the execution is queued, so the
                                // checklist recognises the tutorial app by this name once the
                                // import finishes.
                                BuildMasterConfig.Onboarding.TutorialApplicationName = config.ApplicationName;
                                // The config is serialized to persisted-object XML and queued as a
                                // manual "Import Application" execution. The returned id is
                                // nullable and is read with .Value below.
                                var execId = await new Context(false).Executions_CreateManualExecutionAsync("Import Application", Persistence.SerializeToPersistedObjectXml(config), null);
                                // Starts the dispatcher so the queued import runs now. The modal
                                // then closes and opens the live execution page.
                                ServiceUtil.RunExecuter("Execution Dispatcher");

                                // Closing with a URL sends the user to the running import. The
                                // checklist then sees the tutorial by its stored name once the
                                // import has created it.
                                this.CloseModalWindow(Executions.ExecutionInProgressPage.BuildUrl(execId.Value));
                                return;
                            }
                        },
                        new CloseModalButtonLink()
                    )
                );
            }
        }

        /// <summary>
        /// This modal is purely informational and creates nothing itself.
        /// </summary>
        [ModalPage]
        [CanonicalUrl("/homepage/new-application")]
        [PageTitle("Create your first real application")]
        private sealed class CreateFirstApplicationPage : BuildMasterSimplePage
        {
            public static string BuildUrl() => HttpArgumentProvider.BuildUrl<BuildMasterOverviewPage.CreateFirstApplicationPage>();

            /// <summary>
            /// The checklist opens this page without RefreshOnClose, so closing it leaves the
            /// checklist as it was until the next page load.
            /// </summary>
            protected override void CreateChildControls()
            {
                // The Applications link uses Target "_top" so it loads in the main window rather
                // than inside the modal.
                this.MainContent.Add(
                    new InfoBox(InfoBoxType.Information,
                        new P("To create a new application in BuildMaster, look for the application selector in the top navigation: it says ", new I("Search applications...")),
                        new P("You can also create a new application by going to ", new A(AllApplicationsPage.BuildUrl(), "Applications") { Target = "_top" }, " > Create Application.")
                    ),
                    new ActionButtonContainer(
                        new CloseModalButtonLink()
                    )
                );
            }
        }
    }
}
