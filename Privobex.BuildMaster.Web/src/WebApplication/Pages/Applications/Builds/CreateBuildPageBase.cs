/*
 * Builds a modal form that creates a build for one of the application's active releases and
 * submits it through a stored procedure. CreateChildControls loads the releases that match the
 * page's import mode and picks one, either from the query string or the first in the list. It then
 * checks that the release's workflow has steps and assembles the release picker, build number box,
 * deployables list and three variable editors. OnLoad then passes the picker's selected release to
 * those editors and shows the promotion and execution sections only when they hold variables. A
 * subclass supplies the save button and import controls, and its click handler calls CreateBuild,
 * which either closes the modal on the new execution or shows the exception message inline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    internal abstract class CreateBuildPageBase : ApplicationPageBase
    {
        protected VariableOverview ctlBuildVariables;
        protected VariableOverview ctlPromotionVariables;
        protected VariableOverview ctlExecutionVariables;
        protected Releases_Slim release;
        protected ReleaseDeployablesList ctlDeployables;
        protected SlimFormField ctlPromotionVariablesContainer;
        protected SlimFormField ctlExecutionVariablesContainer;
        protected ReleasePicker txtReleaseNumber;
        protected ValidatingTextBox txtRequestedBuildNumber;
        protected InfoBox ctlGenericError;
        protected IEnumerable<Builds_Extended> activeBuilds;

        /// <summary>
        /// Loads the application row once, on the first read of BmApplication; First throws if the
        /// stored procedure returns no row.
        /// </summary>
        private Lazy<Applications_Extended> getApplication;

        public CreateBuildPageBase()
        {
            // Because the lambda captures this, ApplicationId is read when the value is first
            // requested, not while the constructor runs.
            this.getApplication = new Lazy<Applications_Extended>(() => StoredProcs.Applications_GetApplication(this.ApplicationId).Execute().Applications_Extended.First());
        }

        protected Applications_Extended BmApplication => this.getApplication.Value;

        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }

        /// <summary>
        /// EnsureChildControls makes CreateChildControls run before the fields below are read. The
        /// null checks cover the early returns there (no matching release, or an empty workflow),
        /// which leave these controls unset.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            this.EnsureChildControls();

            // On postback the picker's current selection wins over the release number each editor
            // was built with.
            if (this.ctlBuildVariables != null && this.txtReleaseNumber != null)
                this.ctlBuildVariables.ReleaseNumber = this.txtReleaseNumber.SelectedValue;
            if (this.ctlPromotionVariables != null && this.txtReleaseNumber != null)
                this.ctlPromotionVariables.ReleaseNumber = this.txtReleaseNumber.SelectedValue;
            if (this.ctlExecutionVariables != null && this.txtReleaseNumber != null)
                this.ctlExecutionVariables.ReleaseNumber = this.txtReleaseNumber.SelectedValue;

            // A section holding no variables is hidden, so an empty "Promotion variables:" or
            // "Execution variables:" row never shows.
            if (this.ctlPromotionVariablesContainer != null && this.ctlPromotionVariables != null)
                this.ctlPromotionVariablesContainer.Visible = this.ctlPromotionVariables.HasVariables;
            if (this.ctlExecutionVariablesContainer != null && this.ctlExecutionVariables != null)
                this.ctlExecutionVariablesContainer.Visible = this.ctlExecutionVariables.HasVariables;

            base.OnLoad(e);
        }
        protected override void CreateChildControls()
        {
            // The XOR keeps releases whose importer configuration state matches the page. With
            // IsImport false, false ^ (config == null) keeps releases with no importer
            // configuration. With IsImport true, true ^ (config == null) keeps only releases that
            // have one.
            var releases = StoredProcs.Releases_GetReleasesSlim(this.ApplicationId, Data.Domains.ReleaseStatus.Active).Execute().Where(r => this.IsImport ^ r.BuildImporterTemplate_Configuration == null);
            // When nothing matches, the page shows only the explanation and a Close button, and
            // every other control field stays null.
            if (!releases.Any())
            {
                this.MainContent.Add(
                    new InfoBox(
                        InfoBox.InfoBoxTypes.Confirm,
                        new B($"There are no active releases {(this.IsImport ? "with a build importer template configured" : "to create a new build")}."),
                        new P(
                            "You need to ",
                            new A("create a release")
                            {
                                Href = CreateOrEditReleasePage.BuildUrl(this.ApplicationId)
                            },
                            " and assign it to a workflow ",
                            this.IsImport ? "with a build importer" : "that uses a build step deployment plan or no build step",
                            " before you can create a build."
                        )
                    ),
                    new ActionButtonContainer(
                        new CloseModalButtonLink
                        {
                            InnerText = "Close"
                        }
                    )
                );
                return;
            }

            // A ReleaseNumber from the query string that is not among the filtered releases falls
            // back to the first filtered release.
            this.release = releases.Where(r => r.Release_Number == this.ReleaseNumber).FirstOrDefault() ?? releases.First();

            // Take(2) checks for at least two releases without counting the rest. Only then does
            // the picker offer "Select release..." and post back on change.
            bool showReleaseDropDown = releases.Take(2).Count() == 2;

            var workflow = StoredProcs.Workflows_GetWorkflow(this.release.Workflow_Id).Execute();
            // A workflow without steps stops the page here with a link to the workflow overview,
            // which is shown only to users holding ApplicationManage.
            if (!workflow.WorkflowSteps_Extended.Any())
            {
                this.MainContent.Add(
                    new InfoBox(
                        InfoBox.InfoBoxTypes.Confirm,
                        new B("There are no deployment steps in the release's workflow."),
                        new P(
                            "You need to ",
                            new SecuredLink
                            {
                                Text = "add additional steps to the workflow",
                                NavigateUrl = WorkflowsOverviewPage.BuildUrl(this.ApplicationId),
                                Target = "_parent",
                                Tasks = new[] { SecuredTask.ApplicationManage }
                            },
                            " before you can create a build."
                        )
                    ),
                    new ActionButtonContainer(
                        new CloseModalButtonLink
                        {
                            InnerText = "Close"
                        }
                    )
                );
                return;
            }

            var wf = workflow.Workflows_Extended.FirstOrDefault();
            // If the release has workflow steps but no workflow row, this is an error rather than
            // a message to the user.
            if (wf == null)
                throw new InvalidOperationException("No workflow for this release.");

            var importBuildControls = this.GetImportBuildControls();

            var app = StoredProcs.Applications_GetApplication(this.ApplicationId).Execute().Applications_Extended.First();

            // Holds the active builds of the chosen release in a protected field.
            this.activeBuilds = StoredProcs.Builds_GetBuilds(this.ApplicationId, release.Release_Number, Data.Domains.BuildStatus.Active).Execute();

            this.txtReleaseNumber = new ReleasePicker(releases)
            {
                ID = "txtReleaseNumber",
                ApplicationId = this.ApplicationId,
                OnlyActiveReleases = true,
                SelectedReleaseNumber = this.ReleaseNumber,
                ShowCreateOption = true,
                AllowAllReleases = showReleaseDropDown,
                AllReleasesText = "Select release...",
                AutoPostBack = showReleaseDropDown
            };
            // Changing the release reloads this page kind, import or new, with the new release
            // number. CreateChildControls then rebuilds every control for that release.
            this.txtReleaseNumber.SelectedIndexChanged += (s, e) =>
            {
                if (this.IsImport)
                    RedirectAndCompleteRequest(ImportBuildPage.BuildUrl(this.ApplicationId, this.txtReleaseNumber.SelectedValue));
                else
                    RedirectAndCompleteRequest(CreateNewBuildPage.BuildUrl(this.ApplicationId, this.txtReleaseNumber.SelectedValue));
            };

            // The deployables list follows the picker through ReleaseNumberControl and returns to
            // the current URL after a manage action.
            this.ctlDeployables = new ReleaseDeployablesList
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumberControl = this.txtReleaseNumber,
                ShowManageLink = true,
                ReturnUrl = this.Context.Request.Url.PathAndQuery
            };

            this.ctlBuildVariables = new VariableOverview
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumber = this.release.Release_Number,
                BuildNumber = "PLACEHOLDER"
            };
            // Promotion variables are scoped to the environment of the workflow's first step, or
            // to none when FirstOrDefault yields no step.
            this.ctlPromotionVariables = new VariableOverview
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumber = this.release.Release_Number,
                BuildNumber = "PLACEHOLDER",
                EnvironmentId = workflow.WorkflowSteps_Extended.FirstOrDefault()?.Environment_Id
            };
            // Execution variables get the first step's environment only when the workflow has no
            // build deployment plan, and no environment otherwise.
            this.ctlExecutionVariables = new VariableOverview
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumber = this.release.Release_Number,
                BuildNumber = "PLACEHOLDER",
                EnvironmentId = wf.Build_DeploymentPlan_Id == null ? workflow.WorkflowSteps_Extended.FirstOrDefault()?.Environment_Id : null,
                ExecutionId = 0
            };


            ctlPromotionVariablesContainer = new SlimFormField("Promotion variables:", ctlPromotionVariables) { ID = "ctlPromotionVariablesContainer" };
            ctlExecutionVariablesContainer = new SlimFormField("Execution variables:", ctlExecutionVariables) { ID = "ctlExecutionVariablesContainer" };

            this.txtRequestedBuildNumber = new ValidatingTextBox
            {
                DefaultText = this.GetRequestedBuildNumberDefaultText()
            };

            this.ctlGenericError = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Error,
                Visible = false
            };

            // The error box comes first and starts hidden; CreateBuild reveals it. The Deployables
            // row appears only when the application's ShowDeployables_Indicator is set.
            this.MainContent.Add(
                this.ctlGenericError,
                new WhiteBox(
                    new SlimFormField("Release:", this.txtReleaseNumber),
                    new SlimFormField("Build number:", this.txtRequestedBuildNumber)
                    {
                        HelpText = "By default, BuildMaster will automatically increment the build number based on the application's build number scheme. To specify one manually, enter it here. Note that every build number in a release must be greater than the previous, or if the release is set to use the Application Unique build number scheme, it must be the greater than all other builds for the application."
                    },
                    new SlimFormField("Deployables:", this.ctlDeployables) { Visible = this.ApplicationRow.ShowDeployables_Indicator },
                    importBuildControls,
                    new SlimFormField("Build variables:", this.ctlBuildVariables),
                    ctlPromotionVariablesContainer,
                    ctlExecutionVariablesContainer
                ),
                new ActionButtonContainer(
                    this.GetSaveButton(),
                    new CloseModalButtonLink()
                )
            );
        }
        /// <summary>
        /// Returns the controls placed between Deployables and Build variables in the form.
        /// </summary>
        protected abstract Control GetImportBuildControls();
        /// <summary>
        /// The default text shown in an empty build number box.
        /// </summary>
        protected virtual string GetRequestedBuildNumberDefaultText()
        {
            return "auto";
        }
        protected abstract System.Web.UI.WebControls.Button GetSaveButton();
        /// <summary>
        /// Decides which releases the page lists and which page a release change redirects to.
        /// </summary>
        protected virtual bool IsImport => false;
        /// <summary>
        /// Any exception thrown inside, including the missing-release check, is caught and shown in
        /// ctlGenericError instead of failing the request.
        /// </summary>
        protected void CreateBuild(BuildImporterBase importer = null)
        {
            try
            {
                if (string.IsNullOrEmpty(this.txtReleaseNumber.SelectedValue))
                    throw new InvalidOperationException("A release number is required.");

                var requestedBuildNumber = this.txtRequestedBuildNumber.Text;
                // A typed build number always wins. Only when the box is empty and the importer
                // provides a custom build number is that number used.
                if (string.IsNullOrEmpty(requestedBuildNumber) && importer != null && importer is ICustomBuildNumberProvider)
                {
                    requestedBuildNumber = ((ICustomBuildNumberProvider)importer).BuildNumber;
                }

                // Empty text is passed as null, which according to the field's help text leaves
                // the build number to the application's scheme. The importer, when one is given,
                // is serialized to persisted-object XML; otherwise null is passed.
                var buildId = StoredProcs.Builds_CreateBuild(
                    this.ApplicationId,
                    this.txtReleaseNumber.SelectedValue,
                    Data.Domains.YN.Yes,
                    Data.Domains.YN.Yes,
                    null,
                    requestedBuildNumber.NullIf(string.Empty),
                    this.ctlBuildVariables.GetVariablesXml(),
                    this.ctlPromotionVariables.GetVariablesXml(),
                    this.ctlExecutionVariables.GetVariablesXml(),
                    importer == null ? null : Privobex.BuildMaster.Util.Persistence.SerializeToPersistedObjectXml(importer)
                ).Execute();
                // On success the modal closes onto the execution progress page for the new build's
                // id.
                this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(this.ApplicationId, this.txtReleaseNumber.SelectedValue, buildId));
            }
            catch (Exception ex)
            {
                // Each failed attempt appends another message to the same box.
                this.ctlGenericError.Visible = true;
                this.ctlGenericError.Controls.AddLiteral(ex.Message);
            }
        }
    }
}
