/*
 * Lets a user pick an action type to add to a deployment plan's action group, and serves an AJAX
 * handler that filters the same catalogue by text and tags. GetAllActions wraps every component
 * ExtensionsManager returns for ActionBase in an ActionInfo, which holds the install, provider,
 * server-selection and license flags. ActionLink turns an ActionInfo into an anchor whose target
 * depends on those flags. These links appear in the most-common list and in the search results,
 * and they supply the redirect when ActionQualifiedTypeNameToCreate is given. The page hands the
 * handler URL to its embedded script, which calls SearchActions with applicationId,
 * planActionGroupId, searchTerms and tagsCsv.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Actions.Database;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Administration.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Applications.Plans;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using static Privobex.Web.Controls.RenderDelegator;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Web.HttpHandlers;
using Privobex.BuildMaster.Web.Security;
using ExtensionComponent = Privobex.Extensibility.ExtensionComponent;
using InstallExtensionsPage = Privobex.Common.WebApplication.Pages.Administration.Extensions.InstallExtensionsPage;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    /// <summary>
    /// Shown as a modal at /plans/create-new-action and guarded by the ManageDeploymentPlans
    /// secured task.
    /// </summary>
    [ApplicationCanonicalUrl("/plans/create-new-action")]
    [Tag("actions")]
    [PageTitle("Create New Action")]
    [ModalPage]
    [Privobex.BuildMaster.Web.Security.SecuredTaskRequired(Privobex.BuildMaster.Web.Security.SecuredTask.ManageDeploymentPlans)]
    internal sealed class CreateActionModalPage : ApplicationPageBase
    {
        /// <summary>
        /// The action group the new action is added to, carried into every link ActionLink builds.
        /// </summary>
        [QueryStringArgument]
        public int PlanActionGroupId { get; set; }
        /// <summary>
        /// When set, CreateChildControls builds no page and redirects instead: either to the
        /// matching action's link, compared with ComponentTypeNameAndAssembly ignoring case, or to
        /// the plain page URL if no action matches.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string ActionQualifiedTypeNameToCreate { get; set; }

        public static string BuildUrl(int applicationId, int actionGroupId)
        {
            return BuildBaseUrl<CreateActionModalPage>(applicationId, Arg("PlanActionGroupId", actionGroupId));
        }
        /// <summary>
        /// Preselects an action type; the name must be the assembly-qualified form held in
        /// ActionTypeQualifiedName, otherwise the page falls back to the plain URL.
        /// </summary>
        public static string BuildUrl(int applicationId, int actionGroupId, string actionQualifiedTypeNameToCreate)
        {
            return BuildBaseUrl<CreateActionModalPage>(applicationId, Arg("PlanActionGroupId", actionGroupId), Arg("ActionQualifiedTypeNameToCreate", actionQualifiedTypeNameToCreate));
        }

        public override ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        #region Search Extension

        /// <summary>
        /// Runs through the DelegateHandler created in CreateChildControls and writes an HTML
        /// fragment of ActionLinks rather than a whole page, so the script can place it in the
        /// results container.
        /// </summary>
        private static void SearchActions(HttpContext context)
        {
            int applicationId = int.Parse(context.Request.QueryString["applicationId"]);
            int planActionGroupId = int.Parse(context.Request.QueryString["planActionGroupId"]);

            string searchTerms = context.Request.QueryString["searchTerms"];
            // A tagsCsv of "Database, ,Files" becomes ["Database","Files"], since items are
            // trimmed and blanks dropped; an empty value means no tag filter.
            var tags = context.Request.QueryString["tagsCsv"].Split(',').Select(t => t.Trim()).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();

            // Escaping makes the search text match literally, so characters such as '.' or '*' are
            // not read as regex syntax.
            var matcher = new Regex(Regex.Escape(searchTerms), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

            // An action passes when the search text occurs in its name, description and extension
            // name joined together (blank text matches all) and it carries every requested tag,
            // ignoring case. Example: requested ["db","sql"] against action tags
            // ["DB","SQL","Files"] gives an intersection of 2, which equals the requested count,
            // so the action passes.
            var actions = GetAllActions(applicationId, planActionGroupId, a =>
                (string.IsNullOrWhiteSpace(searchTerms) || matcher.IsMatch(a.Name + a.Description + a.ExtensionName))
                && (!tags.Any() || (tags.Intersect(a.Tags, StringComparer.OrdinalIgnoreCase).Count() == tags.Count))
            ).Select(a => new ActionLink(a));

            // Clearing drops anything already buffered, so the body holds only this fragment.
            context.Response.Clear();
            context.Response.ContentType = "text/html";
            using (var writer = new HtmlTextWriter(context.Response.Output))
            {
                if (!actions.Any())
                {
                    new P("No actions were found that match the filter criteria. Try broadening the filter by removing tags or search terms.") { Class = "no-search-results" }.RenderControl(writer);
                }
                else
                {
                    foreach (var action in actions)
                    {
                        // ActionLink builds its heading, description and tags in
                        // CreateChildControls, so that step is forced here before a standalone
                        // render outside the page lifecycle.
                        action.CallEnsureChildControls();
                        action.RenderControl(writer);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The filter runs before sorting, and a null filter keeps every action. Installed actions
        /// come first because true sorts after false and the order is descending; ties are ordered
        /// by name.
        /// </summary>
        private static ReadOnlyCollection<ActionInfo> GetAllActions(int applicationId, int planActionGroupId, Func<ActionInfo, bool> actionFilter)
        {
            var canManageActions = WebUserContext.CanPerformTask(Privobex.BuildMaster.Web.Security.SecuredTask.ManageActions);

            var actions = ExtensionsManager.GetComponentsByBaseClass<ActionBase>()
                .Select(c => new ActionInfo(c, applicationId, planActionGroupId));

            if (actionFilter != null)
                actions = actions.Where(actionFilter);

            return actions.OrderByDescending(action => action.IsInstalled).ThenBy(action => action.Name).ToList().AsReadOnly();
        }
        /// <summary>
        /// One action component plus the application and group it would be added to. The flags are
        /// fixed in the constructor, while name, description and tags are read from the component
        /// on each access.
        /// </summary>
        private sealed class ActionInfo
        {
            private ExtensionComponent component;
            /// <summary>
            /// Maps a few action type full names to the license flag that enables them; an unlisted
            /// action is always allowed. Each delegate is called when an ActionInfo is built, so
            /// the license is read at that moment.
            /// </summary>
            private static readonly IDictionary<string, Func<bool?>> actionsToLicenseRequirementMap = new Dictionary<string, Func<bool?>>
            {
                { "Privobex.BuildMaster.Extensibility.Actions.Database.PackageChangeScriptsAction", () => LicensingInformation.Instance.ChangeScriptDeployer },
                { "Privobex.BuildMaster.Extensibility.Actions.Configuration.DeployAllConfigurationFilesAction", () => LicensingInformation.Instance.ConfigFilesUnlimited },
                { "Privobex.BuildMaster.Extensibility.Actions.BuildMaster.WaitForChangeControlsAction", () => LicensingInformation.Instance.ChangeControls }
            };

            public ActionInfo(ExtensionComponent component, int applicationId, int planActionGroupId)
            {
                this.component = component;

                this.ApplicationId = applicationId;
                this.PlanActionGroupId = planActionGroupId;

                // Uninstalled components keep both flags false, because ActionLink sends them to
                // installation before looking at either flag.
                if (component.IsInstalled)
                {
                    // Provider-based means ProviderBasedAction<> is among the type's ancestors and
                    // yields generic arguments.
                    this.IsProviderBased = component.ComponentType.GetGenericArgumentsFromAncestor(typeof(ProviderBasedAction<>)).Length != 0;

                    // Agent-based actions need a server picked unless their ActionProperties
                    // attribute sets DefaultToLocalServer; every other action skips server
                    // selection.
                    if (component.ComponentType.IsSubclassOf(typeof(AgentBasedActionBase)))
                        this.SkipServerSelection = (Attribute.GetCustomAttribute(component.ComponentType, typeof(Privobex.BuildMaster.Extensibility.Actions.ActionPropertiesAttribute)) as Privobex.BuildMaster.Extensibility.Actions.ActionPropertiesAttribute)?.DefaultToLocalServer ?? false;
                    else
                        this.SkipServerSelection = true;
                }

                Func<bool?> licReq;
                // A listed action whose license flag is null counts as not licensed; an unlisted
                // action counts as valid.
                this.IsValidForCurrentLicense = actionsToLicenseRequirementMap.TryGetValue(component.ComponentType.FullName, out licReq) ? licReq() ?? false : true;

            }

            public string Name => this.component.Name;
            public string Description => this.component.Description;
            public bool IsProviderBased { get; private set; }
            public bool IsInstalled => this.component.IsInstalled;
            public bool SkipServerSelection { get; private set; }
            public string ExtensionName => this.component.ExtensionName;
            public int ApplicationId { get; private set; }
            public int PlanActionGroupId { get; private set; }
            public string ActionTypeQualifiedName => this.component.ComponentTypeNameAndAssembly;
            public Type ActionType => this.component.ComponentType;
            public bool IsValidForCurrentLicense { get; private set; }

            public string[] Tags
            {
                get { return this.component.Tags; }
            }
        }

        /// <summary>
        /// Chooses the next step as the Href, in this order: install the extension, choose a
        /// provider, open the editor, or pick a server. An uninstalled action therefore always
        /// leads to installation whatever its other flags say.
        /// </summary>
        private sealed class ActionLink : A
        {
            public ActionLink(ActionInfo action)
            {
                this.Class = "action" + (action.IsInstalled ? string.Empty : " uninstalled");

                this.Name = action.Name;
                this.Description = action.Description;

                if (!action.IsInstalled)
                {
                    this.Href = InstallExtensionsPage.BuildUrl(action.ExtensionName);
                }
                else if (action.IsProviderBased)
                {
                    // Qualified type names contain commas and spaces, so the name is URL-encoded
                    // into the routed SelectProvider address.
                    this.Href = WUtil.RoutedUrl<SelectProvider>(
                        "planActionGroupId=" + action.PlanActionGroupId,
                        "actionType=" + HttpUtility.UrlEncode(action.ActionTypeQualifiedName)
                        );
                }
                else if (action.SkipServerSelection)
                {
                    // No server step: the link opens the edit page directly.
                    var p = EditActionModalPage.BuildUrl(action.ApplicationId, action.PlanActionGroupId, action.ActionType, null, 1);
                    this.Href = p;
                }
                else
                {
                    this.Href = SelectServerModalPage.BuildUrl(action.ApplicationId, action.PlanActionGroupId, action.ActionType);
                }

                this.Tags = action.Tags;
            }

            public string Name { get; private set; }
            public string Description { get; private set; }
            public string[] Tags { get; private set; }

            /// <summary>
            /// Exposes the protected EnsureChildControls so the static search handler can build the
            /// children before rendering.
            /// </summary>
            public void CallEnsureChildControls()
            {
                this.EnsureChildControls();
            }

            protected override void CreateChildControls()
            {
                this.Controls.Add(
                    new H3(this.Name),
                    new Span(this.Description) { Class = "description" },
                    new Span(this.Tags.Select(t => new Span(t))) { Class = "action-tag-container" }
                    );

                base.CreateChildControls();
            }
        }

        /// <summary>
        /// ClientIDMode.Static writes the given ID unchanged into the HTML, so client code and
        /// styles can reach these containers by fixed ids such as "search-results".
        /// </summary>
        private sealed class StaticDiv : Privobex.Web.Controls.SimpleHtml.Div
        {
            public StaticDiv(string id, params object[] content)
                : base(content)
            {
                this.ID = id;
                this.ClientIDMode = System.Web.UI.ClientIDMode.Static;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Registers the jQuery UI tabs script before rendering so the page references it.
            this.IncludeClientResource(PrivobexLibCR.jqui.jquery_ui_tabs);
            base.OnPreRender(e);
        }

        protected override void CreateChildControls()
        {
            // The full unfiltered catalogue serves the redirect lookup, the tag bar and the
            // most-common join.
            var allActions = GetAllActions(this.ApplicationId, this.PlanActionGroupId, null);

            if (this.ActionQualifiedTypeNameToCreate != null) //specified action on the query string, redirect to that
            {
                var action = allActions.FirstOrDefault(a => a.ActionTypeQualifiedName.Equals(this.ActionQualifiedTypeNameToCreate, StringComparison.OrdinalIgnoreCase));

                if (action == null) //couldn't find that action, redirect without the query string
                    this.Response.Redirect(BuildUrl(this.ApplicationId, this.PlanActionGroupId));
                else //redirect to the action!
                    this.Response.Redirect(new ActionLink(action).Href);

                return;
            }

            // The filter bar's tags are every tag of every action, de-duplicated case-sensitively
            // and sorted.
            var tags = allActions.SelectMany(a => a.Tags).Distinct().OrderBy(tag => tag).ToList();

            // Asks for up to 10 most common action types and joins them to the catalogue by
            // qualified type name, ignoring case. The join keeps the stored procedure's order, and
            // types missing from the catalogue drop out, so fewer than 10 links may appear.
            var mostCommonActions = StoredProcs
                .Plans_GetMostCommonActions(10)
                .Execute()
                .Join(allActions, mca => mca.Action_Type, action => action.ActionTypeQualifiedName, (mca, action) => new ActionLink(action), StringComparer.OrdinalIgnoreCase);

            this.MainContent.Add(
                new StaticDiv("action-search",
                    new StaticDiv("search-container",
                        new H3("Start typing to filter actions by name, or select a tag to filter actions by tag."),
                        new LiteralControl("<input type=\"text\" value=\"\" class=\"search-box\" />"),
                        new Span() { InnerHtml = "&nbsp;", Class = "clear-search" }
                    ),
                    new StaticDiv("tag-filter",
                        new Div(tags.Select(tag => new Span(tag))) { Class = "tag-container" }
                    ),
                    new StaticDiv("search-results-container",
                        new H3("Action Search Results"),
                        new StaticDiv("search-results",
                            new P("Start typing to search for actions...")
                        )
                    ),
                    new StaticDiv("common-actions",
                        new H3("Most Common Actions"),
                        mostCommonActions
                    ),
                    new ActionButtonContainer(new CloseModalButtonLink()),
                    new InlineScriptResource
                    {
                        ResourceName = "Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans.CreateActionModalPage.js",
                        Replacements = new
                        {
                            this.ApplicationId,
                            this.PlanActionGroupId,
                            ActiveImageUrl = StatusImg.GetStatusImageUrl(StatusType.Loading),
                            SearchActionsHandlerUrl = DelegateHandler.Create(SearchActions)
                        }
                    }
                )
            );
        }
    }
}
