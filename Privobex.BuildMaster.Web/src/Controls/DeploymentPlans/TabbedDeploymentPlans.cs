/*
 * Builds the whole tabbed deployment-plan view for one application. CreateChildControls validates
 * the required properties and creates one EnvironmentTab per environment, each filled with
 * ActionGroup controls. These are grouped from the flat plan rows, and each group receives an
 * admin button strip. It then adds a document-ready script that initialises the client-side plugin
 * on the tab container with the resolved endpoint URLs and the application id. OnPreRender
 * registers that plugin's client resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.Services;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.BuildMaster.Web.WebApplication.Applications.Plans;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.DeploymentPlans
{
    public sealed class TabbedDeploymentPlans : Control
    {
        public string ResequenceActionUrl { get; set; }
        public string ResequenceActionGroupUrl { get; set; }
        public string ChangeActionGroupUrl { get; set; }
        public string ChangeActionGroupEnvironmentUrl { get; set; }
        public int ApplicationId { get; set; }
        public IEnumerable<Privobex.BuildMaster.Data.Tables.Environments> Environments { get; set; }
        public IEnumerable<Privobex.BuildMaster.Data.Tables.Plans_InApplications> PlansInApplications { get; set; }
        /// <summary>
        /// Passed to every ActionGroup so that each group prints its deployable line or not; this
        /// is the only public property that EnsureValidProperties does not check.
        /// </summary>
        public bool RenderDeployableName { get; set; }

        public TabbedDeploymentPlans()
        {
            this.EnableViewState = false;
        }

        protected override void CreateChildControls()
        {
            this.EnsureValidProperties();

            // With no environments, no child controls are added and nothing is rendered.
            if (!this.Environments.Any())
                return;

            var ctlTabContainer = new EnvironmentTabContainer()
            {
                Environments = this.Environments
            };

            foreach (var environment in this.Environments)
            {
                // Each tab receives the rows for its own environment, in the order of
                // Environments, which matches the order EnvironmentTabContainer uses to write the
                // nav links.
                var currentTab = new EnvironmentTab(environment) { ApplicationId = this.ApplicationId };
                currentTab.ActionGroups.AddRange(
                    this.BuildActionGroupsForEnvironment(environment.Environment_Id, ctlTabContainer));

                ctlTabContainer.Tabs.Add(currentTab);
            }

            this.Controls.Add(
                new Control[]
                {
                    ctlTabContainer,
                    new RenderJQueryDocReadyDelegator((w) => w.Write(
@"
  $('#" + ctlTabContainer.ClientID + @"').inedobm_tabbeddeploymentplans({{
    resequenceActionUrl: '{0}',
    resequenceActionGroupUrl: '{1}',
    changeActionGroupUrl: '{2}',
    changeActionGroupEnvironmentUrl: '{3}',
    applicationId: {4}
  }});",
                        this.ResolveUrl(this.ResequenceActionUrl),
                        this.ResolveUrl(this.ResequenceActionGroupUrl),
                        this.ResolveUrl(this.ChangeActionGroupUrl),
                        this.ResolveUrl(ChangeActionGroupEnvironmentUrl),
                        this.ApplicationId
                    )
                )
            });
        }
        /// <summary>
        /// Folds the flat rows into groups by watching for PlanActionGroup_Id to change. This
        /// relies on all rows of one group being adjacent: rows for groups 5, 7, 5 would give three
        /// groups. Rows (group 5, action 1), (group 5, action 2), (group 7, no action) give group 5
        /// with two actions and group 7 with none. The method is lazy, but AddRange enumerates it
        /// at once.
        /// </summary>
        private IEnumerable<ActionGroup> BuildActionGroupsForEnvironment(int environmentId, EnvironmentTabContainer container)
        {
            ActionGroup group = null;

            var plans = this.PlansInApplications.Where(p => p.Environment_Id == environmentId);

            foreach (var plan in plans)
            {
                if (group == null)
                {
                    // The group's own fields come from the first row seen for that group; later
                    // rows only add actions.
                    group = new ActionGroup(plan) { RenderDeployableName = this.RenderDeployableName };
                    group.AdminContainer = this.BuildActionGroupAdminContainer(plan, group, container, environmentId);
                }
                else if (group.PlanActionGroupId != plan.PlanActionGroup_Id)
                {
                    // The finished group is yielded only when a different group id appears, so the
                    // last group has to be yielded after the loop.
                    yield return group;
                    group = new ActionGroup(plan) { RenderDeployableName = this.RenderDeployableName };

                    group.AdminContainer = this.BuildActionGroupAdminContainer(plan, group, container, environmentId);
                }

                // A row without Action_Sequence stands for a group that has no actions, so it adds
                // no Action and only keeps the group present.
                if (plan.Action_Sequence.HasValue)
                {
                    group.Actions.Add(
                        new Action(plan)
                        {
                            ServerImage = new ServerImage(plan)
                        }
                    );
                }
            }

            if (group != null)
                yield return group;
        }

        protected override void OnPreRender(EventArgs e)
        {
            ((IClientResourceManagerHost)this.Page).IncludeClientResource(WebApplication.Resources.WebResources.inedobm_tabbeddeploymentplans);
            base.OnPreRender(e);
        }

        /// <summary>
        /// Called once per action group, and it fetches all script actions on each call. The whole
        /// strip is hidden when the user lacks plan-admin rights for the environment, but its
        /// controls are still built. Delete and add-action dialogs refresh the whole tab container
        /// when closed, while the edit dialog refreshes only this group, passing its id as data.
        /// </summary>
        private AdminContainer BuildActionGroupAdminContainer(Plans_InApplications plan, ActionGroup parent, EnvironmentTabContainer container, int environmentId)
        {
            var scriptActions = ScriptActions.GetAllScriptActions();

            // build the admin container
            var ctlAdminContainer = new AdminContainer()
            {
                Visible = WebUserContext.Current.IsAuthorizedForTask(Privobex.BuildMaster.Web.Security.SecuredTask.AdminDeploymentPlans, this.ApplicationId, environmentId)
            };

            ctlAdminContainer.Controls.Add(new DragHandle() { ToolTip = "Click and drag to re-order this action group..." });
            ctlAdminContainer.Controls.Add(
                new ModalHyperLink()
                {
                    NavigateUrl = WUtil.RoutedUrl<WebApplication.Applications.Plans.DeletePlanActionGroup>(
                        "planActionGroupId=" + plan.PlanActionGroup_Id
                    ),
                    ImageUrl = "/Resources/Images/Icons/smalldeleteicon.svg",
                    AlternateText = "Delete",
                    ToolTip = "Delete this action group...",
                    UpdateOnClose = container,
                    ModalHeight = 300
                }
            );
            ctlAdminContainer.Controls.Add(
                new ModalHyperLink()
                {
                    NavigateUrl = WUtil.RoutedUrl<WebApplication.Applications.Plans.ActionGroupProperties>(
                        "planActionGroupId=" + plan.PlanActionGroup_Id
                    ),
                    ImageUrl = "/Resources/Images/Icons/smallediticon.svg",
                    AlternateText = "Edit properties",
                    ToolTip = "Edit this action group's properties...",
                    UpdateOnClose = new PartialRenderDirective()
                    {
                        Target = parent,
                        Data = parent.PlanActionGroupId.ToString()
                    },
                    ModalWidth = 750,
                    ModalHeight = 750
                }
            );

            var link = new ModalHyperLink()
            {
                NavigateUrl = CreateActionModalPage.BuildUrl(plan.Application_Id, plan.PlanActionGroup_Id),
                ImageUrl = "/Resources/Images/Icons/smalladdicon.svg",
                AlternateText = "Add action",
                ToolTip = "Add a new action to this action group...",
                UpdateOnClose = container,
                ModalWidth = 800,
                ModalHeight = 700
            };

            // The add icon is the hover trigger. Its menu lists a plain "Add Action" entry
            // followed by one entry per script action, and the menu is shown only when at least
            // one script action exists.
            ctlAdminContainer.Controls.Add(
                new DelayedHoverMenu(
                    link,
                    new[]
                    {
                        new ModalHyperLink()
                        {
                            NavigateUrl = CreateActionModalPage.BuildUrl(plan.Application_Id, plan.PlanActionGroup_Id),
                            Text = "Add Action",
                            UpdateOnClose = container,
                            ModalWidth = 800,
                            ModalHeight = 700
                        }
                    }.Concat(
                        scriptActions.Select(
                            action => new ModalHyperLink()
                            {
                                NavigateUrl = WebApplication.Pages.Plans.AddScriptActionPage.BuildUrl(plan.PlanActionGroup_Id, action.ScriptTypeCode),
                                Text = action.Action.Name,
                                ToolTip = action.Action.Description,
                                UpdateOnClose = container,
                                ModalWidth = 800,
                                ModalHeight = 700
                            }
                    ))
                )
                { MenuVisible = scriptActions.Any() }
            );

            ctlAdminContainer.Controls.Add(
                new RecipePickerButton(Privobex.BuildMaster.Extensibility.Recipes.RecipeScopes.ActionGroup)
                {
                    DisplayType = RecipePickerButton.DisplayTypes.Image,
                    RecipePropertyInfo = new RecipePropertyInfo()
                    {
                        ActionGroupId = plan.PlanActionGroup_Id,
                        ApplicationId = this.ApplicationId,
                        EnvironmentId = plan.Environment_Id
                    }
                }
            );

            return ctlAdminContainer;
        }

        /// <summary>
        /// ApplicationId 0 counts as unset, alongside the four URLs and the two data sequences
        /// being null; any one of these stops child creation with InvalidOperationException.
        /// </summary>
        private void EnsureValidProperties()
        {
            if (this.ResequenceActionUrl == null ||
                this.ResequenceActionGroupUrl == null ||
                this.ChangeActionGroupUrl == null ||
                this.ChangeActionGroupEnvironmentUrl == null ||
                this.Environments == null ||
                this.PlansInApplications == null ||
                this.ApplicationId == 0
            )
            {
                throw new InvalidOperationException("All public properties must not be null (nor 0) to create this control.");
            }
        }
    }
}
