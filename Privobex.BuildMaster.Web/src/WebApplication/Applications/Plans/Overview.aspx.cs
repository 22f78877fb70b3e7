/*
 * The deployment plans page for an application. It shows the plans for each environment the user
 * may manage in a tabbed control, and it exposes four static handlers that reorder or move action
 * groups and actions. When an environmentId is present, Init redirects to this same page with a
 * fragment pointing at that environment's tab. PartialRender re-renders either the whole tabbed
 * control or one action group. It reads the control field that CreateChildControls sets.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.ProcessRunners;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.DeploymentPlans;
using Privobex.BuildMaster.Web.HttpHandlers;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;


namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    [Privobex.BuildMaster.Web.WebApplication.Pages.ApplicationNavigationCategory(Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout.PrimaryApplicationNavigationCategory.DeploymentPlans)]
    [Privobex.BuildMaster.Tag("deployment-plans")]
    [Privobex.BuildMaster.Tag("actions")]
    internal sealed class Overview : LegacyPageBase
    {
        private TabbedDeploymentPlans ctlTabbedDeploymentPlans;

        public Overview()
        {
            // The title is fixed in the constructor from the application context, and the
            // PageHeading built later reuses it.
            this.Title = ApplicationContext.ApplicationName + " Deployment Plans";
            this.MasterPageFile = "~/Resources/MasterPages/Application.master";
            this.Init += (s, e) =>
            {
                // Without a positive environment id the page renders normally; with one, the
                // request is redirected.
                if (this.EnvironmentId <= 0)
                    return;

                // Single() throws if the lookup returns no environment or more than one.
                var environment = Data.StoredProcs.Environments_GetEnvironment(this.EnvironmentId).Execute().Environments_Extended.Single();
                // Response.Redirect with a single argument ends the response, so the rest of the
                // page lifecycle does not run. The environment id becomes a tab fragment built
                // from the environment's name.
                Response.Redirect(WUtil.RoutedUrl<Overview>() + "#" + EnvironmentTab.FormatId(environment.Environment_Name));
            };
        }

        protected override Privobex.Web.ClientResources.ResourceVersion TargetClientScriptVersion
        {
            get
            {
                return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161;
            }
        }

        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ManageDeploymentPlans, SecuredTask.ManagePlanActions }; }
        }

        protected override int EnvironmentId
        {
            get { return this.parseQueryStringId("environmentId", false); }
        }

        /// <summary>
        /// "render-nothing" writes nothing, and "default" writes the whole tabbed control. An
        /// integer string such as "42" writes the child with id "plan-action-group-42", and any
        /// other value throws.
        /// </summary>
        protected override void PartialRender(HtmlTextWriter writer, string data)
        {
            if (data == "render-nothing")
                return;
            else if (data == "default")
            {
                this.ctlTabbedDeploymentPlans.RenderControl(writer);
                return;
            }

            var actionGroupId = Privobex.BuildMaster.Util.Int.ParseN(data);
            if (actionGroupId != null)
            {
                // If no control has that id, FindControl returns null and the RenderControl call
                // throws.
                this.ctlTabbedDeploymentPlans.FindControl(
                    string.Format("plan-action-group-{0}", data)
                ).RenderControl(writer);
                return;
            }

            throw new InvalidOperationException();
        }
        protected override void CreateChildControls()
        {
            // This is a deferred LINQ query, so the authorization filter runs again each time it
            // is enumerated: by both Any() calls below and by the tabbed control. Only
            // environments where the user may manage deployment plans survive, and each is reduced
            // to its id and name.
            var environments = from env in Data.StoredProcs.Environments_GetEnvironments(ApplicationContext.ApplicationId).Execute()
                               where WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ManageDeploymentPlans, this.ApplicationId, env.Environment_Id)
                               select new Data.Tables.Environments { Environment_Id = env.Environment_Id, Environment_Name = env.Environment_Name };

            // The four URL properties are handler URLs created from the static methods below, and
            // each is paired with the action it performs.
            this.ctlTabbedDeploymentPlans = new TabbedDeploymentPlans
            {
                ApplicationId = this.ApplicationId,
                ResequenceActionUrl = DelegateHandler.Create(ResequenceAction),
                ResequenceActionGroupUrl = DelegateHandler.Create(ResequenceActionGroup),
                ChangeActionGroupUrl = DelegateHandler.Create(ChangeActionGroup),
                ChangeActionGroupEnvironmentUrl = DelegateHandler.Create(ChangeActionGroupEnvironment),
                Environments = environments,
                PlansInApplications = Data.StoredProcs.Plans_GetPlansInApplications(this.ApplicationId, null, null).Execute(),
                RenderDeployableName = WUtil.Applications.HasMoreThan1Deployable(this.ApplicationId)
            };

            // The info box is visible only when no environment passed the filter, and the
            // expand/collapse buttons only when at least one did, so exactly one of the two
            // appears.
            this.MainContent.Add(
                new PageHeading
                {
                    Title = this.Title,
                    Description = "When a build is promoted, a promotion plan is executed that deploys the application"
                      + " to the target environment."
                },
                new Privobex.BuildMaster.Web.Controls.InfoBox()
                {
                    BoxType = Privobex.BuildMaster.Web.Controls.InfoBox.InfoBoxTypes.Android,
                    Visible = !environments.Any(),
                    Controls =
                    {
                    new Privobex.Web.Controls.SimpleHtml.P("There are no workflow steps set up for this application. Visit the "
                        + "Manage Deployment Workflows page to add environments to this application's workflow."),
                    new ActionButtonContainer(
                        new HyperLinkButton()
                        {
                            Text = "Create or Edit Workflow",
                            NavigateUrl = Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows.WorkflowsOverviewPage.BuildUrl(this.ApplicationId)
                        }
                    )}
                },
                new ExpandCollapseButtons()
                {
                    TargetClientSideSelector = ".action-groups .actions,.action-group-predicates",
                    Visible = environments.Any()
                },
                ctlTabbedDeploymentPlans
            );
        }

        /// <summary>
        /// Like the other three handlers, this runs without a page instance and reads its ids from
        /// the request. A missing or non-numeric value reaches the stored procedure as whatever
        /// ParseN returns for it.
        /// </summary>
        [SecuredTaskRequired(SecuredTask.ManagePlanActions), WriteExceptionsAsText]
        private static void ResequenceActionGroup(HttpContext context)
        {
            Data.StoredProcs.Plans_ResequenceActionGroup(
                actionGroupId: Privobex.BuildMaster.Util.Int.ParseN(context.Request["planActionGroupId"]),
                newSequence: Privobex.BuildMaster.Util.Int.ParseN(context.Request["newPlanActionGroupSequence"])
            ).ExecuteNonQuery();
        }

        /// <summary>
        /// Moves the action at actionSequence within its group to newActionSequence.
        /// </summary>
        [SecuredTaskRequired(SecuredTask.ManagePlanActions), WriteExceptionsAsText]
        private static void ResequenceAction(HttpContext context)
        {
            Data.StoredProcs.Plans_ResequenceAction(
                Privobex.BuildMaster.Util.Int.ParseN(context.Request["planActionGroupId"]),
                Privobex.BuildMaster.Util.Int.ParseN(context.Request["actionSequence"]),
                Privobex.BuildMaster.Util.Int.ParseN(context.Request["newActionSequence"])
            ).ExecuteNonQuery();
        }
        /// <summary>
        /// Reassigns an action group to the environment given by environmentId.
        /// </summary>
        [SecuredTaskRequired(SecuredTask.ManagePlanActions), WriteExceptionsAsText]
        private static void ChangeActionGroupEnvironment(HttpContext context)
        {
            Data.StoredProcs.Plans_ChangeActionGroupEnvironment(
                Privobex.BuildMaster.Util.Int.ParseN(context.Request["planActionGroupId"]),
                Privobex.BuildMaster.Util.Int.ParseN(context.Request["environmentId"])
            ).ExecuteNonQuery();
        }

        /// <summary>
        /// Moves one action out of its group into newPlanActionGroupId, at position
        /// newActionSequence.
        /// </summary>
        [SecuredTaskRequired(SecuredTask.ManagePlanActions), WriteExceptionsAsText]
        private static void ChangeActionGroup(HttpContext context)
        {
            Data.StoredProcs.Plans_ChangeActionGroup(
                actionGroupId: Privobex.BuildMaster.Util.Int.ParseN(context.Request["planActionGroupId"]),
                actionSequence: Privobex.BuildMaster.Util.Int.ParseN(context.Request["actionSequence"]),
                newActionGroupId: Privobex.BuildMaster.Util.Int.ParseN(context.Request["newPlanActionGroupId"]),
                newActionSequence: Privobex.BuildMaster.Util.Int.ParseN(context.Request["newActionSequence"])
            ).ExecuteNonQuery();
        }
    }
}
