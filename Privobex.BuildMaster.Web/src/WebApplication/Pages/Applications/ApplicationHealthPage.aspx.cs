/*
 * Renders a setup checklist for one application, reporting whether it has deployables, an active
 * workflow, deployment plans and releases. CreateChildControls loads the application row and a
 * health summary, then builds four help boxes with CreateInfoBox and places them in the page. It
 * then fills each box with a status sentence, switching the box to a warning when its check fails.
 * Action links appear only when the current user holds the matching task permission and, for
 * releases and plans, when the prerequisite checks pass. For inactive applications a warning box
 * offers a reactivate button, which calls ReactivateApplication over AJAX; that method checks the
 * administer permission again before running the stored procedure.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    /// <summary>
    /// Viewing needs only ApplicationView; each editing link below checks its own stronger task
    /// separately.
    /// </summary>
    [Tag("applications")]
    [ApplicationCanonicalUrl("/application-health")]
    [SecuredTaskRequired(SecuredTask.ApplicationView)]
    internal sealed class ApplicationHealthPage : ApplicationPageBase
    {
        /// <summary>
        /// Builds this page's route for the given application id through the shared base helper, so
        /// other pages can link to it.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<ApplicationHealthPage>(applicationId);
        }
        protected override void CreateChildControls()
        {
            // First() throws when the procedure returns no row for ApplicationId, so an unknown id
            // fails here instead of rendering an empty page.
            var application = StoredProcs.Applications_GetApplication(this.ApplicationId).Execute().First();

            // The same title is reused as the PageHeading text further down.
            this.Title = application.Application_Name + " Application Health";

            // The boxes are created empty of status and added to mainDiv right away; their status
            // text and buttons are appended later, after the heading and description. Their order
            // in mainDiv sets the display order (deployables, workflows, plans, releases), not the
            // order in which they are filled.
            var infoBoxDeployables = CreateInfoBox("Deployables", "A deployable represents a deployable component of an application, for example: a compiled executable, a website, a set of database change scripts, a Windows service, a framework library, etc.", "//docs.example/buildmaster/core-concepts/releases/deployables");
            var infoBoxWorkflow = CreateInfoBox("Workflows", "A workflow represents the sequence of environments that a build must be promoted to prior to being considered deployed and \"in production.\" It also defines the approvals and requirements necessary for promotion.", "//docs.example/buildmaster/core-concepts/promotion-workflows");
            var infoBoxPlans = CreateInfoBox("Deployment Plans", "A deployment plan describes the steps necessary to deploy an application to a particular environment.", "//docs.example/buildmaster/deployment-automation/deployment-plans");
            var infoBoxReleases = CreateInfoBox("Releases", "A release represents a planned set of changes to an application.", "//docs.example/buildmaster/core-concepts/releases");

            // Every conditional and most Visible flags below are driven by this summary's flags.
            var health = WUtil.Applications.GetApplicationHealth(application.Application_Id);

            var mainDiv = new Div
            {
                Controls =
                {
                    new InfoBox
                    {
                        // Shown only for a deactivated application. Its button is further hidden
                        // unless the user may administer the application; clicking it sends the
                        // application id to ReactivateApplication, then redirects to the overview
                        // page.
                        Visible = !health.IsActive,
                        BoxType = InfoBox.InfoBoxTypes.Warning,
                        Controls =
                        {
                            new P("This application has been deactivated and will not appear in any lists or dropdowns throughout BuildMaster."),
                            new ActionButtonContainer(
                                new ActionButtonLink 
                                { 
                                    Text = "Reactivate Application", 
                                    Visible = WebUserContext.CanPerformTask(SecuredTask.ApplicationAdminister, applicationId: application.Application_Id),
                                    ActionHandler = ActionHandlerDirective.Create(new Action<int>(ReactivateApplication), application.Application_Id),
                                    RedirectToOnClose = ApplicationOverviewPage.BuildUrl(application.Application_Id)
                                }
                            )
                        }
                    },
                    infoBoxDeployables,
                    infoBoxWorkflow,
                    infoBoxPlans,
                    infoBoxReleases
                }
            };

            // The heading, the question box and mainDiv are added in that order. The boxes inside
            // mainDiv are the same objects filled below, so content appended to them later still
            // renders.
            MainContent.Add(
                new PageHeading
                {
                    Title = this.Title
                },
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Question,
                    Controls = 
                    {
                        new P("Prior to being used in BuildMaster, certain aspects of this application " +
                            "must first be configured. Once the following issues are resolved, this page will " +
                            "no longer appear for this application.")
                    }
                },
                mainDiv
            );

            // A passing check keeps the Help type set by CreateInfoBox and only adds a
            // confirmation sentence.
            if (health.HasDeployable)
            {
                infoBoxDeployables.Controls.Add(
                    new P("There is at least one deployable set up for this application.")
                );
            }
            else
            {
                // A failing check switches the box from Help to Warning so that the missing item
                // stands out.
                infoBoxDeployables.BoxType = InfoBox.InfoBoxTypes.Warning;
                infoBoxDeployables.Controls.Add(
                    new P("There are no deployables setup for this application.")
                );
            }
            // This button is added whatever the health result is; only the DeployablesManage
            // permission hides it.
            infoBoxDeployables.Controls.Add(
                new ActionButtonContainer(new ButtonLink
                    {
                        Visible = WebUserContext.CanPerformTask(SecuredTask.DeployablesManage, applicationId: this.ApplicationId),
                        Href = Deployables.DeployablesOverviewPage.BuildUrl(application.Application_Id),
                        InnerText = "Add Deployables"
                    })
            );

            // Only active workflows count, so an application whose workflows are all inactive
            // still gets the warning.
            if (health.HasActiveWorkflow)
            {
                infoBoxWorkflow.Controls.Add(
                    new P("There is at least one active workflow set up for this application.")
                );
            }
            else
            {
                infoBoxWorkflow.BoxType = InfoBox.InfoBoxTypes.Warning;
                infoBoxWorkflow.Controls.Add(
                    new P("There are no active workflows set up for this application.")
                );
            }
            infoBoxWorkflow.Controls.Add(
                new ActionButtonContainer(new ButtonLink
                    {
                        Visible = WebUserContext.CanPerformTask(SecuredTask.WorkflowsManage, applicationId: this.ApplicationId),
                        Href = Workflows.WorkflowsOverviewPage.BuildUrl(application.Application_Id),
                        InnerText = "Create Workflows"
                    })
            );

            if (health.HasRelease)
            {
                infoBoxReleases.Controls.Add(
                    new P("There is at least one release set up for this application.")
                );
            }
            else
            {
                infoBoxReleases.BoxType = InfoBox.InfoBoxTypes.Warning;
                infoBoxReleases.Controls.Add(
                    new P("There are no releases setup for this application.")
                );
            }

            // The note appears when either prerequisite is missing. For example, HasDeployable
            // true with HasActiveWorkflow false still shows it.
            if (!health.HasActiveWorkflow || !health.HasDeployable)
            {
                infoBoxReleases.Controls.Add(
                    new P("A workflow and at least one deployable must also be created in order to create a release.")
                );
            }

            // The release button needs the ReleasesCreate permission plus both prerequisites,
            // matching the note above. With all three it opens the create form as a modal.
            infoBoxReleases.Controls.Add(
                new ActionButtonContainer(new OpenModalButtonLink
                    {
                        InnerHtml = "Create New Release",
                        Href = Releases.CreateOrEditReleasePage.BuildUrl(application.Application_Id, null, null),
                        Visible = WebUserContext.CanPerformTask(SecuredTask.ReleasesCreate, applicationId: this.ApplicationId) && health.HasActiveWorkflow && health.HasDeployable
                    })
            );

            if (health.HasDeploymentPlans)
            {
                infoBoxPlans.Controls.Add(
                    new P("There are deployment plans for this application.")
                );
            }
            else
            {
                infoBoxPlans.BoxType = InfoBox.InfoBoxTypes.Warning;
                infoBoxPlans.Controls.Add(
                    new P("There are no deployment plans for this application.")
                );
            }

            // Deployment plans depend only on an active workflow, not on deployables.
            if (!health.HasActiveWorkflow)
            {
                infoBoxPlans.Controls.Add(
                    new P("A workflow must be created before deployment plans can be configured.")
                );
            }

            // The link needs both DeploymentConfigure and WorkflowsManage plus an active workflow.
            // A user holding only DeploymentConfigure does not see it.
            infoBoxPlans.Controls.Add(
                new ActionButtonContainer(new ButtonLink
                    {
                        Href = Plans.PlanOverviewPage.BuildUrl(application.Application_Id),
                        Visible = WebUserContext.CanPerformTask(SecuredTask.DeploymentConfigure, applicationId: this.ApplicationId) &&
                            WebUserContext.CanPerformTask(SecuredTask.WorkflowsManage, applicationId: this.ApplicationId) &&
                            health.HasActiveWorkflow,
                        InnerText = "Configure Deployment Plans"
                    })
            );
        }

        /// <summary>
        /// Every box starts as Help type with a heading, the description and a link opening in a
        /// new window. Callers may change BoxType and append more controls afterwards.
        /// </summary>
        private static InfoBox CreateInfoBox(string title, string description, string learnMoreHref)
        {
            return new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Help,
                Controls =
                {
                    new H2(title),
                    new P(description, " ", new A { InnerText = "Learn more...", Href = learnMoreHref, Target = "_blank" })
                }
            };
        }

        /// <summary>
        /// This method is reachable from client calls, so hiding the button is not its only guard.
        /// It validates ApplicationAdminister itself, for the id it receives, before changing
        /// anything.
        /// </summary>
        [AjaxMethod]
        [ForceManualTaskValidation]
        private static void ReactivateApplication(int applicationId)
        {
            WebUserContext.ValidatePrivileges(
                SecuredTask.ApplicationAdminister,
                applicationId: applicationId
            );

            // Runs after the privilege check above; the client then follows the button's redirect
            // to the overview page.
            StoredProcs.Applications_ReactivateApplication(applicationId).Execute();
        }
    }
}
