/*
 * Builds an application's setup checklist page. It loads the application by ID and fails if it is
 * absent, then reads one health result and fills four info boxes, one each for deployables,
 * workflows, deployment plans and releases. Each box starts as help and becomes a warning when its
 * check fails. Each box gets a button that shows only when the user holds the needed task and, for
 * releases and plans, when the prerequisite pieces exist. A warning that shows only for an
 * inactive application offers re-activation through an Ajax method, which re-checks rights before
 * running the stored procedure.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Handlers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications
{
    /// <summary>
    /// Served at one canonical URL and two older page names, so links to either older name still
    /// resolve here.
    /// </summary>
    [Tag("applications")]
    [ApplicationCanonicalUrl("/application-health")]
    [ApplicationAlternateUrl("/ApplicationHealth.aspx")]
    [ApplicationAlternateUrl("/ApplicationHealth2.aspx")]
    internal sealed class ApplicationHealth : LegacyPageBase
    {
        public ApplicationHealth()
        {
            // Set in the constructor so the master page is in place before the page's PreInit
            // stage, when ASP.NET applies it.
            this.MasterPageFile = "~/Resources/MasterPages/Application.master";
        }

        protected override SecuredTask[] TasksPerformed
        {
            // Only exploring rights are needed to view the page; the manage, add/edit and grooming
            // tasks are checked per button below.
            get { return new[] { SecuredTasks.Application_Explore }; }
        }

        public static string BuildUrl(int applicationId)
        {
            // The type argument selects this page's route; the application ID is its only
            // parameter.
            return BuildBaseUrl<ApplicationHealth>(applicationId);
        }

        /// <summary>
        /// Lists each missing setup step for an application, with a link to fix it when the user
        /// holds the task needed.
        /// </summary>
        protected override void CreateChildControls()
        {
            // FirstOrDefault yields null when the procedure returns no row, and the check below
            // turns that into an exception.
            var application = StoredProcs.Applications_GetApplication(base.ApplicationId)
                .Execute()
                .FirstOrDefault();

            // Fails before any controls are built, so an unknown ID never renders a partial page.
            if (application == null)
                throw new InvalidOperationException("Application (ID=" + base.ApplicationId + ") was not found.");

            // For an application named Web the title is "Web Application Health", which is also
            // reused as the page heading.
            this.Title = application.Application_Name + " Application Health";

            // Runs after Title is set, so the base controls see the application's title.
            base.CreateChildControls();

            // Holds the re-activation warning and then the four boxes in display order:
            // deployables, workflows, deployment plans, releases. The boxes are filled later in a
            // different order, which does not change where they appear.
            var div = new Div();

            var deployableBox = CreateInfoBox(
                "Deployables",
                "A deployable represents a deployable component of an application, for example: a compiled executable, a website, a set of database change scripts, a Windows service, a framework library, etc.",
                "//docs.example/support/documentation/buildmaster/core-concepts/releases/deployables"
            );

            var workflowBox = CreateInfoBox(
                "Workflows",
                "A workflow represents the sequence of environments that a build must be promoted to prior to being considered deployed and \"in production.\" It also defines the approvals and requirements necessary for promotion.",
                "//docs.example/support/documentation/buildmaster/core-concepts/promotion-workflows"
            );

            var deploymentPlanBox = CreateInfoBox(
                "Deployment Plans",
                "A deployment plan describes the steps necessary to deploy an application to a particular environment.",
                "//docs.example/support/documentation/buildmaster/deployment-automation/deployment-plans"
            );

            var releaseBox = CreateInfoBox(
                "Releases",
                "A release represents a planned set of changes to an application.",
                "//docs.example/support/documentation/buildmaster/core-concepts/releases"
            );

            // One call supplies every flag read below: the active state and the four setup checks.
            var ahealth = WUtil.Applications.GetApplicationHealth(application.Application_Id);

            // The de-activated warning stays in the tree but is hidden while the application is
            // active.
            div.Add(
                new InfoBox(InfoBox.InfoBoxTypes.Warning,
                    new P("This application has been de-activated and will not appear in any lists or dropdowns throughout BuildMaster."),
                    new ActionButtonContainer(new ActionButtonLink
                    {
                        Visible = WebUserContext.CanPerformTask(SecuredTasks.Application_Manage, applicationId: application.Application_Id),
                        Text = "Re-activate Application",
                        ActionHandler = ActionHandlerDirective.Create(ReactivateApplication, application.Application_Id),
                        RedirectToOnClose = ApplicationOverviewPage.BuildUrl(application.Application_Id)
                    })
                ) { Visible = !ahealth.IsActive },
                deployableBox,
                workflowBox,
                deploymentPlanBox,
                releaseBox
            );

            // The heading and the general recommendation come first, so the re-activation warning
            // and the boxes render beneath them.
            this.MainContent.Add(
                new PageHeading { Title = this.Title },
                new InfoBox(InfoBox.InfoBoxTypes.Recommendation,
                    new P("Prior to being used in BuildMaster, certain aspects of this application must first be configured. Once the following issues are resolved, this page will no longer appear for this application.")
                ),
                div
            );

            // The boxes are added to the page before they are filled; they are reference objects,
            // so the content added below still shows.
            if (ahealth.HasDeployable)
            {
                deployableBox.Add(new P("There is at least one deployable set up for this application."));
            }
            else
            {
                // A failed check only changes the box type and text; the add button below is
                // appended in both branches, so it can still be reached after one deployable
                // exists.
                deployableBox.BoxType = InfoBox.InfoBoxTypes.Warning;
                deployableBox.Add(new P("There are no deployables setup for this application."));
            }
            // Shown to users holding the deployable add/edit task; this check, unlike the
            // re-activation button's, passes no application ID.
            deployableBox.Add(
                new ActionButtonContainer(new HyperLinkButton
                {
                    Visible = WebUserContext.Current.IsAuthorizedForTask(SecuredTasks.Deployable_AddEdit),
                    NavigateUrl = DeployablesOverviewPage.BuildUrl(application.Application_Id),
                    Text = "Add Deployables",

                })
            );

            if (ahealth.HasActiveWorkflow)
            {
                workflowBox.Add(new P("There is at least one active workflow set up for this application."));
            }
            else
            {
                // Same pattern as deployables: Warning plus a status line when no active workflow
                // exists.
                workflowBox.BoxType = InfoBox.InfoBoxTypes.Warning;
                workflowBox.Add(new P("There are no active workflows set up for this application."));
            }
            // Links to the workflows overview for users holding the workflow-management task,
            // whatever the check's result.
            workflowBox.Add(
                new ActionButtonContainer(new HyperLinkButton
                {
                    Visible = WebUserContext.Current.IsAuthorizedForTask(SecuredTasks.Deployment_ManageWorkflows),
                    NavigateUrl = WorkflowsOverviewPage.BuildUrl(application.Application_Id),
                    Text = "Create Workflows",

                })
            );


            // The status line here reflects only whether a release exists; the prerequisites are
            // reported separately below.
            if (ahealth.HasRelease)
                releaseBox.Add(new P("There is at least one release set up for this application."));
            else
            {
                releaseBox.BoxType = InfoBox.InfoBoxTypes.Warning;
                releaseBox.Add(new P("There are no releases setup for this application."));
            }

            // Releases need both an active workflow and a deployable, so the create button below
            // is hidden until both exist.
            if (!(ahealth.HasActiveWorkflow && ahealth.HasDeployable))
                releaseBox.Add(new P("A workflow and at least one deployable must also be created in order to create a release."));

            // Opens the release form in a modal instead of navigating. For example, a user with
            // release rights and an active workflow but no deployable gets the prerequisite note
            // and no button.
            releaseBox.Add(
                new ActionButtonContainer(new OpenModalButtonLink
                {
                    InnerHtml = "Create New Release",
                    Href = CreateOrEditReleasePage.BuildUrl(application.Application_Id),
                    Visible = WebUserContext.Current.IsAuthorizedForTask(SecuredTasks.Application_ManageRelease) && ahealth.HasActiveWorkflow && ahealth.HasDeployable
                })
            );

            // Like the other boxes, a failed check switches this one to Warning before the
            // prerequisite note and button are added.
            if (ahealth.HasDeploymentPlans)
                deploymentPlanBox.Add(new P("There are deployment plans for this application."));
            else
            {
                deploymentPlanBox.BoxType = InfoBox.InfoBoxTypes.Warning;
                deploymentPlanBox.Add(new P("There are no deployment plans for this application."));
            }

            // Plans depend on a workflow, so the configure button also needs an active workflow on
            // top of both task rights.
            if (!ahealth.HasActiveWorkflow)
                deploymentPlanBox.Add(new P("A workflow must be created before deployment plans can be configured."));

            // Needs all three of the grooming task, the workflow-management task and an active
            // workflow. If any one is missing the button is hidden, while the status text stays.
            deploymentPlanBox.Add(
                new ActionButtonContainer(new HyperLinkButton
                {
                    Visible = WebUserContext.Current.IsAuthorizedForTask(SecuredTasks.Deployment_Groom) && WebUserContext.Current.IsAuthorizedForTask(SecuredTasks.Deployment_ManageWorkflows) && ahealth.HasActiveWorkflow,
                    NavigateUrl = PlanOverviewPage.BuildUrl(application.Application_Id),
                    Text = "Configure Deployment Plans"
                })
            );
        }

        /// <summary>
        /// Every box starts as Help and is switched to Warning by the caller when its check fails.
        /// </summary>
        private static InfoBox CreateInfoBox(string title, string description, string learnMoreHref)
        {
            // The description and a "Learn more..." link that opens in a new tab share one
            // paragraph, separated by the appended space.
            return new InfoBox(
                InfoBox.InfoBoxTypes.Help,
                new H2(title),
                new P(description + " ", new A { InnerText = "Learn more...", Href = learnMoreHref, Target = "_blank" })
            );
        }

        /// <summary>
        /// Task rights are checked by hand inside the method, since they depend on the application
        /// ID argument.
        /// </summary>
        [AjaxMethod, ForceManualTaskValidation]
        private static void ReactivateApplication(int applicationId)
        {
            // The rights check comes before the stored procedure, so the reactivation runs only
            // after validation for this application ID.
            WebUserContext.ValidatePrivileges(SecuredTasks.Application_Manage, applicationId: applicationId);
            // After the call returns, the button's RedirectToOnClose sends the user back to the
            // application overview.
            StoredProcs.Applications_ReactivateApplication(applicationId).Execute();
        }
    }
}
