/*
 * Modal page that creates and promotes a build for one application from a build importer.
 * CreateChildControls loads the application's active releases and picks a release. It stops with
 * an info box when there is no release, when the release has no pipeline, or when the pipeline has
 * no importer template. Otherwise it builds a form with a release picker, an optional build
 * number, build variables pre-filled from their declarations, and the importer editor. The Import
 * Build postback handler checks the variable lines, builds the importer from the editor, calls
 * CreateAndPromoteBuild and closes the modal. Any failure is shown in a hidden error box and
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Controls.MarkupExtensions;
using Privobex.BuildMaster.Web.WebApplication.Controls.Widgets;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.BuildMaster.WebApplication.Pages.Executions;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    /// <summary>
    /// Creates and promotes a build in one step.
    /// </summary>
    [Tag("builds")]
    [Tag("continuous-integration")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    [CanonicalUrl("/builds/import")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuilds)]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Builds)]
    [PageTitle("Import Build")]
    internal sealed class ImportBuildPage : BuildMasterPage, Web.Security.IScopedByApplication
    {
        [QueryStringArgument]
        public int ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }

        /// <summary>
        /// Explicit implementation exposes the required query-string ApplicationId as int?; because
        /// the source property is a non-nullable int, this never returns null.
        /// </summary>
        int? Web.Security.IScopedByApplication.ApplicationId => this.ApplicationId;

        /// <summary>
        /// The release picker's change handler calls this, so choosing a release reloads the page
        /// with that ReleaseNumber.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber = null)
        {
            return HttpArgumentProvider.BuildUrl<ImportBuildPage>(Arg(nameof(ApplicationId), applicationId), Arg(nameof(ReleaseNumber), releaseNumber));
        }
        protected override void CreateChildControls()
        {
            var application = Data.DB.Applications_GetApplication(this.ApplicationId);
            this.Title = "Import " + application.Application_Name + " Build";

            // Only active releases are loaded; the picker is also told OnlyActiveReleases, and
            // everything below works from this same list.
            var releases = Data.DB.Releases_GetReleases(this.ApplicationId, Data.Domains.ReleaseStatus.Active);

            // With no active release the page offers only a link to create one, passing the
            // current raw URL as returnUrl.
            if (releases.Count == 0)
            {
                this.MainContent.Add(
                    new InfoBox(
                        InfoBoxType.Information,
                        new B("There are no active releases."),
                        new P("You need to ", new A(CreateOrEditReleasePage.BuildUrl(this.ApplicationId, returnUrl: this.Context.Request.RawUrl), "create a release"), " before you can create a build.")
                    ),
                    new ActionButtonContainer(
                        new CloseModalButtonLink()
                    )
                );
            }
            else
            {
                // Hidden until the postback handler adds messages and sets Visible; it is added
                // first to MainContent, so errors appear above the form.
                var ctlError = new InfoBox(InfoBoxType.Error) { Visible = false };

                // With no ReleaseNumber argument, the default is the release that sorts first by
                // Latest_Build_CreatedOn_Date in ascending order. For example, with release 1.2
                // built yesterday and 1.3 built today, 1.2 is preselected. AutoPostBack is on only
                // when there is more than one release.
                var txtReleaseNumber = new ReleasePicker(releases)
                {
                    AutoPostBack = releases.Count() > 1,
                    ApplicationId = this.ApplicationId,
                    OnlyActiveReleases = true,
                    ShowCreateOption = true,
                    SelectedReleaseNumber = ReleaseNumber ??
                        (from r in releases orderby r.Latest_Build_CreatedOn_Date select r.Release_Number).FirstOrDefault()                        
                };
                // A new selection redirects instead of updating controls in place. The pipeline,
                // template and importer editor therefore depend on the selected release and are
                // rebuilt from the new URL.
                txtReleaseNumber.SelectedValueChanged +=
                    (s, e) => this.RedirectAndCompleteRequest(BuildUrl(this.ApplicationId, txtReleaseNumber.SelectedValue));

                var importerHost = new BuildImporterEditorHost();

                // The pipeline lookup goes by the picker's selected release, which is the
                // ReleaseNumber query argument when given and the default release otherwise.
                var release = releases.FirstOrDefault(r => r.Release_Number == txtReleaseNumber.SelectedReleaseNumber);
                // release is null when the selected number is not among the active releases, for
                // example a ReleaseNumber argument naming an inactive release; the link then
                // carries a null release number.
                if (release?.Pipeline_Id == null)
                {
                    this.MainContent.Add(
                        new InfoBox(
                            InfoBoxType.Information,
                            new B("The selected release does not have a pipeline associated with it."),
                            new P("You need to ", new A(CreateOrEditReleasePage.BuildUrl(this.ApplicationId, release?.Release_Number, returnUrl: this.Context.Request.RawUrl), "assign a pipeline"), " before you can import a build.")
                        ),
                        new ActionButtonContainer(
                            new CloseModalButtonLink()
                        )
                    );

                    // Returning here adds nothing else, so no form or import button is shown
                    // without a pipeline.
                    return;
                }
                else
                {

                    // Pipeline_Id.Value cannot throw here because the null case returned above.
                    var template = Privobex.BuildMaster.Pipelines.Pipeline.CreateFromId(release.Pipeline_Id.Value).GetBuildImporterTemplate();
                    if (template == null)
                    {
                        this.MainContent.Add(
                            new InfoBox(
                                InfoBoxType.Information,
                                new B("The selected release's pipeline does not have a build importer template associated with it."),
                                new P("You need to ", new A(Privobex.BuildMaster.Web.WebApplication.Pages.Builds.CreateBuildPage.BuildUrl(this.ApplicationId, release?.Release_Number), "create a build instead."))
                            ),
                            new ActionButtonContainer(
                                new CloseModalButtonLink()
                            )
                        );

                        return;
                    }
                    else
                    {
                        // Initialize must run before ExtensionType is read for the build number
                        // box and before the handler calls CreateImporterFromEditor.
                        importerHost.Initialize(template, this.ApplicationId);
                    }


                    // The placeholder text depends on whether the importer type supplies its own
                    // build numbers; the box accepts at most 10 characters.
                    var txtBuildNumber = new ValidatingTextBox
                    {
                        DefaultText = GetRequestedBuildNumberDefaultText(importerHost.ExtensionType),
                        MaxLength = 10
                    };

                    // The keys are compared case-insensitively, so typed names match declarations
                    // whatever their case; ToDictionary throws if two declarations differ only in
                    // case.
                    var buildVariableDeclarations = Data.DB.Variables_GetVariableDeclarations(Data.Domains.VariableScope.Build, this.ApplicationId)
                        .ToDictionary(v => v.Variable_Name, StringComparer.OrdinalIgnoreCase);
                    // Pre-filled with one "Name=DefaultValue" line per declared build variable, in
                    // descending name order; the user edits these lines and the handler parses
                    // them back.
                    var txtBuildVariables = new ValidatingTextBox
                    {
                        TextMode = TextBoxMode.MultiLine,
                        Rows = 5,
                        Text = string.Join(
                            Environment.NewLine,
                            from v in buildVariableDeclarations.Values
                            orderby v.Variable_Name descending
                            select v.Variable_Name + "=" + v.DefaultValue_Text
                        )
                    };

                    var btnCreate = new PostBackButtonLink(
                        "Import Build",
                        (s, e) =>
                        {
                            CreatedBuild build;

                            // build variables
                            try
                            {
                                // Lines split on LF or CRLF, and blank lines are dropped. Each
                                // line splits only at its first '=', so values may contain '='.
                                // For example, "$Foo = a=b" gives Name "Foo" and Value "a=b",
                                // because the leading '$' is trimmed. A line with no '=' gets an
                                // empty value.
                                var specifiedVariables = from v in Regex.Split(txtBuildVariables.Text, @"\r?\n")
                                                         where !string.IsNullOrWhiteSpace(v)
                                                         let kvp = v.Trim().Split(new[] { '=' }, 2)
                                                         select new
                                                         {
                                                             Name = kvp[0].Trim().TrimStart('$'),
                                                             Value = kvp.Length > 1 ? kvp[1].Trim() : string.Empty
                                                         };

                                // Case-insensitive like the declarations, so "foo" and "FOO" on
                                // separate lines count as the same variable.
                                var buildValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                foreach (var variable in specifiedVariables)
                                {
                                    // A line such as "=x" produces an empty name and fails here.
                                    if (string.IsNullOrWhiteSpace(variable.Name))
                                        throw new InvalidOperationException("Expected variable name before " + variable.Value);
                                    if (buildValues.ContainsKey(variable.Name))
                                        throw new InvalidOperationException("Variable \"" + variable.Name + "\" was specified more than once.");

                                    var declaration = buildVariableDeclarations.GetValueOrDefault(variable.Name);
                                    if (declaration == null)
                                        throw new InvalidOperationException("Variable \"" + variable.Name + "\" is not a valid build variable.");

                                    // An empty value is kept as an empty string for optional
                                    // variables and rejected for required ones. Declared variables
                                    // whose lines were deleted are simply left out of buildValues.
                                    if (string.IsNullOrWhiteSpace(variable.Value))
                                    {
                                        if (declaration.Required_Indicator)
                                            throw new InvalidOperationException("Value for variable \"" + variable.Name + "\" is required.");
                                    }

                                    buildValues[variable.Name] = variable.Value;
                                }


                                // The importer is created only after all variable lines have
                                // passed validation, so an invalid line stops the import before
                                // the editor is read.
                                var importer = importerHost.CreateImporterFromEditor();

                                // The build number text is trimmed and passed through NullIf with
                                // the empty string; the help text states that leaving it empty
                                // lets BuildMaster increment the number itself.
                                build = API.Builds.CreateAndPromoteBuild(
                                    this.ApplicationId,
                                    txtReleaseNumber.SelectedReleaseNumber,
                                    txtBuildNumber.Text?.Trim().NullIf(string.Empty),
                                    buildValues,
                                    importer.SerializeToPersistedObjectXml(),
                                    null
                                );
                            }
                            catch (Exception ex)
                            {
                                // Parsing errors, importer creation failures and API failures all
                                // land here. The user sees the message, the full exception goes to
                                // the log, and the return is needed because build was never
                                // assigned.
                                ctlError.Controls.Add(new P("Could not create build: " + ex.Message), new P("See the error log for details."));
                                ctlError.Visible = true;

                                Privobex.Diagnostics.Logger.Log(Privobex.Diagnostics.MessageLevel.Error, "Could not create build: " + ex.Message, "HTTP", ex.ToString());

                                return;
                            }

                            // If the new build started executions, the modal closes to the first
                            // execution's progress page; otherwise it closes to the build
                            // overview.
                            if (build.ExecutionIds.Count > 0)
                                this.CloseModalWindow(Privobex.BuildMaster.Web.WebApplication.Pages.Executions.ExecutionInProgressPage.BuildUrl(build.ExecutionIds[0]));
                            else
                                this.CloseModalWindow(BuildOverviewPage.BuildUrl(this.ApplicationId, build.BuildId));
                        }
                    );

                    // The variables field is hidden when the application declares no build
                    // variables; its text box then holds no lines, so buildValues stays empty.
                    this.MainContent.Add(
                        ctlError,
                        new SlimFormField("Release:", txtReleaseNumber),
                        new SlimFormField("Build number:", txtBuildNumber)
                        {
                            HelpText = "By default, BuildMaster will automatically increment the build number based"
                                + " on the application's build number scheme. To specify one manually, enter it here. Note that every build number"
                                + " in a release must be greater than the previous, or if the release is set to use the Application Unique build"
                                + " number scheme, it must be the greater than all other builds for the application."
                        },
                        new SlimFormField("Variables:", txtBuildVariables)
                        {
                            Visible = buildVariableDeclarations.Count > 0
                        },
                        importerHost,
                        new ActionButtonContainer(
                            btnCreate,
                            new CloseModalButtonLink()
                        )
                    );
                }
            }
        }

        /// <summary>
        /// Returns "auto" unless the importer type implements ICustomBuildNumberProvider; otherwise
        /// it returns "use &lt;DisplayName&gt; build number", using the type's
        /// DisplayNameAttribute.
        /// </summary>
        private static string GetRequestedBuildNumberDefaultText(Type importerType)
        {
            // GetInterface(string) matches by the interface's simple name, not by type identity.
            var customProviderType = importerType.GetInterface(typeof(Privobex.BuildMaster.Extensibility.BuildImporters.ICustomBuildNumberProvider).Name);
            if (customProviderType == null)
                return "auto";

            var displayName = importerType.GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>();
            return "use " + displayName.DisplayName + " build number";
        }
    }
}
