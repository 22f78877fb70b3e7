/*
 * Shows a modal page where a user picks an action type to add to a plan action group, and serves
 * the live search that narrows that list. GetAllActions wraps each component derived from
 * ActionBase in an ActionInfo, which records its install state, its license check and whether
 * server selection can be skipped. ActionLink turns each ActionInfo into a link to the edit page
 * or, for components not installed, to the install extensions page. CreateChildControls either
 * redirects straight to one requested action type or builds the search box, tag filter,
 * common-actions list and an embedded script. The script posts to SearchActions, which reruns
 * GetAllActions with a text and tag filter and writes the matching links back as an HTML fragment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Actions.Configuration;
using Privobex.BuildMaster.Extensibility.Actions.Database;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Administration.Extensions;
using Privobex.Diagnostics;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using EditActionPage = Privobex.BuildMaster.Web.WebApplication.Pages.Plans.EditActionPage;
using InstallExtensionsPage = Privobex.Common.WebApplication.Pages.Administration.Extensions.InstallExtensionsPage;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    /// <summary>
    /// Modal page for choosing an action type. Its application and environment scope come from the
    /// plan action group named in the query string.
    /// </summary>
    [SecuredTaskRequired(SecuredTask.CreateAction)]
    [Tag("actions")]
    [ModalPage(Width = 800, Height = 600)]
    [PageTitle("Create New Action")]
    [CanonicalUrl("/plans/create-new-action")]
    internal sealed class CreateActionPage : CanonicalPageBase, IScopedByApplication, IScopedByEnvironment
    {
        /// <summary>
        /// Div whose ID is rendered exactly as given, so the embedded script and the stylesheet can
        /// select it by that literal id.
        /// </summary>
        private sealed class StaticDiv : Div
        {
            public StaticDiv(string id, params object[] content)
                : base(content)
            {
                this.ID = id;
                this.ClientIDMode = System.Web.UI.ClientIDMode.Static;
            }
        }

        /// <summary>
        /// Plan action group row, loaded on first use and then reused for this page instance.
        /// </summary>
        private readonly Lazy<PlanActionGroups_Extended> getPlanActionGroup;

        [QueryStringArgument]
        public int PlanActionGroupId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ActionQualifiedTypeNameToCreate { get; set; }

        /// <summary>
        /// Selects which version of the shared client resources the page requests.
        /// </summary>
        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq171; }
        }

        /// <summary>
        /// Reading this runs the lazy lookup, so PlanActionGroupId must already be bound from the
        /// query string.
        /// </summary>
        public int? ApplicationId
        {
            get
            {
                return this.getPlanActionGroup.Value.Application_Id;
            }
        }
        public int? EnvironmentId
        {
            get
            {
                return this.getPlanActionGroup.Value.Environment_Id;
            }
        }

        /// <summary>
        /// The query runs only when ApplicationId or EnvironmentId is first read. First() throws if
        /// the stored procedure returns no row for the id.
        /// </summary>
        public CreateActionPage()
        {
            this.getPlanActionGroup = new Lazy<PlanActionGroups_Extended>(
                 () => StoredProcs.Plans_GetPlanActionGroup(this.PlanActionGroupId).Execute().PlanActionGroups_Extended.First()
            );
        }

        /// <summary>
        /// Builds the plain picker URL. CreateChildControls also redirects here when a requested
        /// type name matches no action.
        /// </summary>
        public static string BuildUrl(int planActionGroupId)
        {
            return BuildBaseUrl<CreateActionPage>(Arg("PlanActionGroupId", planActionGroupId));
        }
        /// <summary>
        /// Builds a URL that makes the page skip the picker and redirect straight to the given
        /// action type's link.
        /// </summary>
        public static string BuildUrl(int planActionGroupId, string actionQualifiedTypeNameToCreate)
        {
            return BuildBaseUrl<CreateActionPage>(Arg("PlanActionGroupId", planActionGroupId), Arg("ActionQualifiedTypeNameToCreate", actionQualifiedTypeNameToCreate));
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The tabs script is registered before base.OnPreRender runs.
            this.IncludeClientResource(Privobex.Web.ClientResources.PrivobexLibCR.jqui.jquery_ui_tabs);
            base.OnPreRender(e);
        }
        protected override void CreateChildControls()
        {
            // ApplicationId.Value throws if the group has no application. No filter is passed, so
            // every action component is listed.
            var actions = GetAllActions(this.ApplicationId.Value, this.PlanActionGroupId, null);

            // The type name is compared case-insensitively with ComponentTypeNameAndAssembly. On a
            // match the user goes wherever that action's link points: the edit page, or the
            // install page when the extension is not installed.
            if (this.ActionQualifiedTypeNameToCreate != null)
            {
                var action = actions.FirstOrDefault(a => a.ActionTypeQualifiedName.Equals(this.ActionQualifiedTypeNameToCreate, StringComparison.OrdinalIgnoreCase));
                if (action == null)
                {
                    Response.Redirect(BuildUrl(this.PlanActionGroupId));
                    return;
                }

                Response.Redirect(new ActionLink(action).Href);
                return;
            }

            // Every tag is lowercased, so tags that differ only in case collapse into one filter
            // entry.
            var tags = from a in actions
                       from t in a.Tags
                       select new { Tag = t.ToLower(), IsInstalled = a.IsInstalled };

            // Tags carried by at least one installed action come first, in alphabetical order.
            // Each tag is kept once.
            var inclusedTags = tags.Where(t => t.IsInstalled).Distinct(t => t.Tag).OrderBy(t => t.Tag).ToList();
            // Tags found only on actions that are not installed come next. For example, if
            // "database" is on one installed and one uninstalled action, it appears only in the
            // first list.
            var otherTags = tags
                .Where(
                    t => !inclusedTags.Any(_t => _t.Tag == t.Tag)
                ).Distinct(t => t.Tag)
                .OrderBy(t => t.Tag)
                .ToList();

            // Takes the ten most common action types and keeps only those whose type name matches
            // a known component, ignoring case. Join keeps the stored procedure's order.
            var commonActions = StoredProcs.Plans_GetMostCommonActions(10).Execute()
                                .Join(
                                    actions,
                                    mca => mca.Action_Type,
                                    action => action.ActionTypeQualifiedName,
                                    (mca, action) => new ActionLink(action),
                                    StringComparer.OrdinalIgnoreCase
                                );
            
            // The element ids below are static. They are the hooks the embedded script uses.
            this.MainContent.Add(
                new StaticDiv("action-search",
                    new StaticDiv("search-container",
                        new H3("Start typing to filter actions by name, or select a tag to filter actions by tag."),
                        new LiteralControl(@"<input type=""text"" value="""" class=""search-box"" />"),
                        new Span { InnerHtml = "&nbsp;", Class = "clear-search" }
                    ),
                    new StaticDiv("tag-filter",
                        new Div(from tag in (inclusedTags.Concat(otherTags))
                                select new Span(tag.Tag) { Class = tag.IsInstalled ? "" : "uninclused" }
                        )
                        {
                            // Tags from the second list get the "uninclused" class, which matches
                            // the class given to links of uninstalled actions.
                            Class = "tag-container"
                        }
                    ),
                    new StaticDiv("search-results-container",
                        new H3("Action Search Results"),
                        new StaticDiv("search-results", new P("Start typing to search for actions..."))
                    ),
                    new StaticDiv("common-actions",
                        new H3("Most Common Actions"),
                        commonActions
                    ),
                    new ActionButtonContainer(new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()),
                    new InlineScriptResource
                    {
                        ResourceName = "Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans.CreateActionModalPage.js",
                        Replacements = new
                        {
                            applicationId = this.ApplicationId,
                            planActionGroupId = this.PlanActionGroupId,
                            loadingImg = StatusImg.GetStatusImageUrl(StatusType.Loading),
                            searchUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(new Privobex.Web.Handlers.ProcessRequestDelegate(SearchActions))
                        }
                    }
                )
            );
        }
        /// <summary>
        /// Static request handler reached through the delegate URL passed to the script, so it runs
        /// with no page lifecycle. It expects the form fields applicationId, planActionGroupId,
        /// searchTerms and tagsCsv. int.Parse throws if either id is missing or not a number.
        /// </summary>
        private static void SearchActions(HttpContext context)
        {
            int applicationId = int.Parse(context.Request.Form["applicationId"]);
            int planActionGroupId = int.Parse(context.Request.Form["planActionGroupId"]);
            string searchTerms = context.Request.Form["searchTerms"];
            // Splits the comma-separated tag list, trims each entry and drops blank ones. For
            // example, " sql, ,iis" becomes ["sql", "iis"].
            var tags = context.Request.Form["tagsCsv"].Split(',')
                               .Select(t => t.Trim())
                               .Where(t => !string.IsNullOrWhiteSpace(t)).ToList();

            // The terms are escaped, so they match as literal text. For example, "c++" matches the
            // characters c++ rather than being read as a pattern.
            var searchRegex = new Regex(Regex.Escape(searchTerms), RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            // Blank search terms skip the text test. The text is matched against the name,
            // description and extension name joined together. An action passes the tag test only
            // when every requested tag is among its tags, ignoring case.
            var actions = from action in GetAllActions(
                                applicationId,
                                planActionGroupId,
                                action =>
                                    (string.IsNullOrWhiteSpace(searchTerms) || searchRegex.IsMatch(action.Name + action.Description + action.ExtensionName))
                                    && (
                                        !tags.Any() ||
                                        tags.Intersect(action.Tags, StringComparer.OrdinalIgnoreCase).Count() == tags.Count
                                    )
                          )
                              select new ActionLink(action);

            // The response carries only an HTML fragment, which the script places into the search
            // results container.
            context.Response.Clear();
            context.Response.ContentType = "text/html";
            using (var writer = new HtmlTextWriter(context.Response.Output))
            {
                if (!actions.Any())
                    new P("No actions were found that match the filter criteria. Try broadening the filter by removing tags or search terms.")
                    {
                        Class = "no-search-results"
                    }.RenderControl(writer);
                else
                    foreach (var action in actions)
                    {
                        // The link's heading, description and tag spans are built here, because no
                        // page lifecycle does it before RenderControl.
                        action.CallEnsureChildControls();
                        action.RenderControl(writer);
                    }
            }
        }

        /// <summary>
        /// Maps a component's full type name to a license check. A null result from the check
        /// counts as not licensed.
        /// </summary>
        private static readonly IDictionary<string, Func<bool?>> actionsToLicenseRequirementMap = new Dictionary<string, Func<bool?>>
        {
            {"Privobex.BuildMaster.Extensibility.Actions.Database.PackageChangeScriptsAction", () => LicensingInformation.Instance.ChangeScriptDeployer},
            {"Privobex.BuildMaster.Extensibility.Actions.Configuration.DeployAllConfigurationFilesAction", () => LicensingInformation.Instance.ConfigFilesUnlimited},
            {"Privobex.BuildMaster.Extensibility.Actions.BuildMaster.WaitForChangeControlsAction", () => LicensingInformation.Instance.ChangeControls },
        };
        /// <summary>
        /// Per-request view of one extension component, with the values this page derives from it.
        /// </summary>
        private sealed class ActionInfo
        {
            private Privobex.Extensibility.ExtensionComponent component;

            public ActionInfo(Privobex.Extensibility.ExtensionComponent component, int applicationId, int planActionGroupId, bool hasServers)
            {
                this.component = component;

                this.ApplicationId = applicationId;
                this.PlanActionGroupId = planActionGroupId;

                // These flags are set only for installed components. Uninstalled ones keep false,
                // and their links go to the install page anyway.
                if (component.IsInstalled)
                {
                    // True when ProviderBasedAction<> appears among the component type's ancestors
                    // with generic arguments.
                    this.IsProviderBased = component.ComponentType.GetGenericArgumentsFromAncestor(typeof(ProviderBasedAction<>)).Length > 0;
                    if (component.ComponentType.IsSubclassOf(typeof(AgentBasedActionBase)))
                    {
                        var attrib = (ActionPropertiesAttribute)Attribute.GetCustomAttribute(component.ComponentType, typeof(ActionPropertiesAttribute));
                        // Agent-based actions skip server selection when the server query found
                        // more than one server, or when their ActionProperties attribute sets
                        // DefaultToLocalServer.
                        this.SkipServerSelection = hasServers || (attrib != null && attrib.DefaultToLocalServer);
                    }
                    else
                    {
                        // Actions not derived from AgentBasedActionBase always skip server
                        // selection.
                        this.SkipServerSelection = true;
                    }
                }

                Func<bool?> checkActionLicense;
                if (actionsToLicenseRequirementMap.TryGetValue(component.ComponentType.FullName, out checkActionLicense))
                {
                    this.IsValidForCurrentLicense = checkActionLicense() ?? false;
                }
                else
                {
                    // Types missing from the license map need no license feature.
                    this.IsValidForCurrentLicense = true;
                }
            }

            public string Name { get { return this.component.Name; } }
            public string Description { get { return this.component.Description; } }

            public bool IsProviderBased { get; private set; }
            public bool IsInstalled { get { return this.component.IsInstalled; } }
            public bool SkipServerSelection { get; private set; }

            public string ExtensionName { get { return this.component.ExtensionName; } }

            public int ApplicationId { get; private set; }
            public int PlanActionGroupId { get; private set; }

            /// <summary>
            /// Type name plus assembly. CreateChildControls and the common-actions join match
            /// against this value, not against ActionType.FullName.
            /// </summary>
            public string ActionTypeQualifiedName { get { return this.component.ComponentTypeNameAndAssembly; } }
            public Type ActionType { get { return this.component.ComponentType; } }

            public bool IsValidForCurrentLicense { get; private set; }
            public string[] Tags { get { return this.component.Tags; } }
        }

        /// <summary>
        /// Anchor for one action. Installed actions link to the edit page, and others link to the
        /// extension install page and carry the "uninclused" class.
        /// </summary>
        private sealed class ActionLink : A
        {
            public ActionLink(ActionInfo action)
            {
                this.Class = "action" + (action.IsInstalled ? "" : " uninclused");

                this.Name = action.Name;
                this.Description = action.Description;

                if (action.IsInstalled)
                {
                    // When server selection is skipped, the four-argument overload is used with
                    // null and 1. Otherwise the two-argument overload is used.
                    if (action.SkipServerSelection)
                        this.Href = EditActionPage.BuildUrl(action.PlanActionGroupId, action.ActionType, null, 1);
                    else
                        this.Href = EditActionPage.BuildUrl(action.PlanActionGroupId, action.ActionType);
                }
                else
                    this.Href = InstallExtensionsPage.BuildUrl(action.ExtensionName);

                this.Tags = action.Tags;
            }

            public string Name { get; private set; }
            public string Description { get; private set; }
            public string[] Tags { get; private set; }

            /// <summary>
            /// Public wrapper around the protected EnsureChildControls, so SearchActions can build
            /// the link's children before rendering.
            /// </summary>
            public void CallEnsureChildControls()
            {
                this.EnsureChildControls();
            }

            protected override void CreateChildControls()
            {
                // Children are added before base.CreateChildControls runs.
                this.Controls.Add(
                    new H3(this.Name),
                    new Span(this.Description) { Class = "description" },
                    new Span(this.Tags.Select(t => new Span(t))) { Class = "action-tag-container" }
                );
                base.CreateChildControls();
            }
        }

        /// <summary>
        /// Builds one ActionInfo per ActionBase component, applies the optional filter, then sorts.
        /// Installed actions come first, because descending order puts true before false, and each
        /// group is sorted by name.
        /// </summary>
        private static ReadOnlyCollection<ActionInfo> GetAllActions(int applicationId, int planActionGroupId, Func<ActionInfo, bool> actionFilter)
        {
            var isAdmin = WebUserContext.CanPerformTask(SecuredTask.Admin_Edit);

            // Take(2) stops reading after two rows. Reading two is enough to decide the "more than
            // one server" test.
            var hasServers = StoredProcs.Environments_GetServers(YN.No)
                                        .Execute()
                                        .Take(2)
                                        .Count() > 1;

            var actions = from c in BuildMaster.Extensibility.ExtensionsManager.GetComponentsByBaseClass<ActionBase>()
                          select new ActionInfo(c, applicationId, planActionGroupId, hasServers);
            if (actionFilter != null)
                actions = actions.Where(actionFilter);

            // Materializing the list means each ActionInfo is built and checked against its
            // license once, rather than on every enumeration.
            return actions
                .OrderByDescending(action => action.IsInstalled)
                .ThenBy(action => action.Name)
                .ToList()
                .AsReadOnly();
        }
    }
}
