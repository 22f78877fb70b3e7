/*
 * Renders the system variables administration page, a table of variables narrowed by a name
 * search, a scope choice and a row cap. The three filters are read from the Count, Scope and
 * SearchTerm query arguments. CreateChildControls builds the filter controls and the page frame
 * and hands the controls to CanonicalVariables. CanonicalVariables registers them in a
 * SimpleFilter, loads every variable, filters, sorts and caps them in memory, and fills the table.
 * Each row links to an edit dialog, shows the decoded value or a hidden marker, lists scope links
 * from ExpandScopes, and offers a delete button bound to the DeleteVariable Ajax handler. Names
 * shown in the table get a value-type sigil from PrefixedVariableName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables;
using Privobex.BuildMaster.Web.WebApplication.Properties;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using static Privobex.BuildMaster.Data.Domains;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    /// <summary>
    /// Only users granted the ManageExtensions secured task may open the page, and it is served at
    /// the canonical administration path that BuildUrl resolves to.
    /// </summary>
    [CanonicalUrl("/administration/variables")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageExtensions)]
    [PageTitle("System Variables")]
    internal sealed class SystemVariablesOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Kept as a string so either a number or the word "all" can arrive; it is parsed only in
        /// CanonicalVariables.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        /// <summary>
        /// A missing or empty term turns off name filtering.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string SearchTerm { get; set; }
        /// <summary>
        /// Missing or empty means System scope, that is, variables with no scope id at all; "any"
        /// turns off scope filtering.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string Scope { get; set; }

        /// <summary>
        /// Both this page's own Variables tab and the value renderers page's Variables tab link
        /// through this address.
        /// </summary>
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<SystemVariablesOverviewPage>();
        }

        /// <summary>
        /// The filter controls are created first because CanonicalVariables needs them to build the
        /// SimpleFilter before it fills the table.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The scopes dictionary is built but never read on this page.
            var scopes = Enum.GetValues(typeof(BuildMasterVariableScope))
                .Cast<BuildMasterVariableScope>()
                .ToDictionary(t => t.ToString(), t => t.ToString());

            // The option values must match the Scope strings tested in the filter below: "" for
            // System, "App", "any", and the enum names for the rest.
            var scopeBuildMasterVariableScope = new Select(
                new Option("System", ""),
                new Option("Environment", BuildMasterVariableScope.Environment.ToString()),
                new Option("Server Role", BuildMasterVariableScope.ServerRole.ToString()),
                new Option("Server", BuildMasterVariableScope.Server.ToString()),
                new Option("Application/Group", "App"),
                new Option("Deployable", "Deployable"){ Visible = BuildMasterConfig.Legacy.Deployables || string.Equals(this.Scope, "Deployable", StringComparison.OrdinalIgnoreCase) }, // the current scopes have no deployable
                new Option("Any", "any")
            );
            // The numeric options use their numbers as Count values, so choosing 50 sends Count=50
            // and the table is cut to the first 50 names.
            var ddlCount = new Select(
                from n in new[] { 25, 50, 100, 250, 500, 1000 }
                select new Option(n.ToString()),
                new Option("all", "all")
            );
            // The search box is registered under the SearchTerm key, so its text becomes the name
            // filter.
            var ctlSearch = new SimpleInput();
            // The banner carries the three filter controls; the true flag on the Variables tab
            // marks it as the selected tab, and the table built by CanonicalVariables sits under
            // the tabs.
            this.MainContent.Add(
                new SimpleAdministrationBanner("System Variables", new[] {
                        new BannerSection("Search:", new Div(ctlSearch){ Class = "search-container" }),
                        new BannerSection("Scope:", scopeBuildMasterVariableScope),
                        new BannerSection("Count:", ddlCount)
                    }),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Variables", BuildUrl(), true),
                        new Tab("Value Renderers", VariableValueRenderersOverviewPage.BuildUrl())
                    ),
                    CanonicalVariables(ddlCount, scopeBuildMasterVariableScope, ctlSearch)
                )
            );

            this.IncludeClientResource(PrivobexLibWebCR.inedojq_actionhyperlink);
        }

        /// <summary>
        /// Returns a Div holding the table and the "Edit as JSON" and "Add Variable" buttons; each
        /// dialog opened from here names tblVariables in UpdateOnClose so the table is refreshed
        /// when it closes.
        /// </summary>
        private object CanonicalVariables(Select cnt, Select scope, SimpleInput ctlSearch)
        {
            var tblVariables = new StyledTable(new StyledTableHeaderRow("Name", "Value", "Scope", ""));

            // The keys match the names of the query-argument properties, which is how each control
            // is tied to its argument.
            var filter = new SimpleFilter(tblVariables)
            {
                { "Count", cnt },
                { "Scope", scope },
                { "SearchTerm", ctlSearch },
            };
            // The filter is added to the head content, apart from the table it is bound to.
            this.HeadContent.Add(filter);
            
            // A missing, "all" or non-numeric Count yields null, which leaves the list uncapped.
            int? count = AH.ParseInt(this.Count);

            // Filtering happens in memory after all variables are loaded. For example, a variable
            // with only Environment_Id set yields a value from the coalesce chain, so the System
            // test returns false and hides it, while Scope "Environment" shows it. A variable with
            // both Application_Id and Environment_Id appears under both "App" and "Environment".
            IEnumerable<Privobex.BuildMaster.Data.Tables.Variables> records = new DB.Context(false).Variables_GetVariables()
                .Where(v =>
                {
                    // The search runs before the scope test, so it narrows every scope, "any"
                    // included.
                    if (!string.IsNullOrEmpty(this.SearchTerm) && v.Variable_Name.IndexOf(this.SearchTerm, StringComparison.OrdinalIgnoreCase) < 0)
                        return false;
                    // Only "any" is compared case-insensitively; the other scope names must match
                    // exactly, and an unrecognised value falls to the final branch and shows
                    // everything.
                    if (string.Equals(this.Scope, "any", StringComparison.OrdinalIgnoreCase))
                        return true;
                    else if (string.IsNullOrEmpty(this.Scope))
                        return !(v.ApplicationGroup_Id ?? v.Application_Id ?? v.Deployable_Id ?? v.Environment_Id ?? v.ServerRole_Id ?? v.Server_Id).HasValue;
                    else if (this.Scope == "App")
                        return (v.Application_Id ?? v.ApplicationGroup_Id).HasValue;
                    else if (this.Scope == BuildMasterVariableScope.ServerRole.ToString())
                        return v.ServerRole_Id.HasValue;
                    else if (this.Scope == BuildMasterVariableScope.Environment.ToString())
                        return v.Environment_Id.HasValue;
                    else if (this.Scope == "Deployable")
                        return v.Deployable_Id.HasValue;
                    else if (this.Scope == BuildMasterVariableScope.Server.ToString())
                        return v.Server_Id.HasValue;
                    else return true;
                })
                .OrderBy(v => v.Variable_Name);

            // Sorting comes before the cap, so Count=25 with 40 matches keeps the 25
            // alphabetically first names.
            if (count != null)
                records = records.Take(count.Value);

            // The flag tracks whether anything was shown without forcing a second enumeration of
            // the lazy query to count it.
            bool hasAny = false;

            // The lazy query runs here, and the database read happens during this loop.
            foreach (var v in records)
            {
                hasAny = true;

                // The link opens the extension configuration editor when the name is defined as an
                // extension configuration variable, and the general editor otherwise. Values are
                // stored as bytes and decoded as UTF-8 unless the variable is marked sensitive.
                tblVariables.Rows.Add(
                    new StyledTableRow(
                        new ModalHyperLink
                        {
                            Href =
                                    ExtensionConfigurationVariable.IsDefined(v.Variable_Name)
                                    ? EditExtensionConfigurationVariablePage.BuildUrl(v.Variable_Name, v.Variable_Id, expandScopes: true)
                                    : CreateOrEditVariablePage.BuildUrl(v.Variable_Id),
                            InnerText = PrefixedVariableName(v),
                            UpdateOnClose = tblVariables
                        },
                        v.Sensitive_Indicator ? (object)new I("(hidden)") : PrivobexLib.UTF8Encoding.GetString(v.Variable_Value),
                        new InlineButtonContainer(ExpandScopes(v)) { Small = true },
                        new ActionButtonContainer(
                            new SmallDeleteActionButton(
                                ActionHandlerDirective.Create<int>(DeleteVariable, v.Variable_Id),
                                "Deleting a variable may affect plan executions. Are you sure you want to delete this variable?"
                            )
                            {
                                UpdateOnClose = tblVariables
                            }
                        )
                    )
                );

            }
            // The message cell spans all four header columns.
            if (!hasAny)
                tblVariables.Rows.Add(new StyledTableRow(new StyledTableCell("There are no variables to display in the selected scope.") { ColumnSpan = 4 }));

            return new Div(
                tblVariables,
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(
                        new OpenModalButtonLink()
                        {    
                            Href = EditJsonVariablesPage.BuildUrl(),
                            InnerText = "Edit as JSON",
                            UpdateOnClose = tblVariables,
                            Class = "button solid grey"
                        }
                    ),
                    new OpenModalButtonLink()
                    {
                        Href = CreateOrEditVariablePage.BuildUrl(),
                        InnerText = "Add Variable",
                        UpdateOnClose = tblVariables,
                    }
                )
            );
        }

        /// <summary>
        /// Builds the name with a value-type sigil; for example, a scalar named Foo shows as
        /// "$Foo", a map as "%Foo", and an unrecognised type as "?Foo".
        /// </summary>
        private static string PrefixedVariableName(Privobex.BuildMaster.Data.Tables.Variables v)
        {
            var prefix = v.ValueType_Code == VariableValueType.Scalar ? '$' :
                         v.ValueType_Code == VariableValueType.Vector ? '@' :
                         v.ValueType_Code == VariableValueType.Map ? '%' :
                         '?';

            return prefix + v.Variable_Name;
        }

        /// <summary>
        /// ForceManualTaskValidation pairs with the explicit permission check below, which is done
        /// against the loaded variable itself.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod]
        [ForceManualTaskValidation]
        private static void DeleteVariable(int id)
        {
            // The variable is loaded first so that the permission check can look at its scopes.
            var v = DB.Variables_GetVariable(id);
            // A variable that is already gone is treated as deleted, so a repeated or stale
            // request does nothing.
            if (v == null)
                return;

            // The permission check must come before the delete; it is expected to throw to block
            // it.
            Privobex.BuildMaster.Util.Variables.ValidateManagePermissions(v);
            DB.Variables_DeleteVariable(id);
        }

        /// <summary>
        /// Yields one link per scope id that is set, so a variable scoped several ways shows
        /// several links, in the fixed order server, environment, role, group, application,
        /// deployable.
        /// </summary>
        private static IEnumerable<object> ExpandScopes(Privobex.BuildMaster.Data.Tables.Variables v)
        {
            // Starts true and is cleared by any scope id that is set, so it ends true only when
            // none are.
            bool global = true;

            if (v.Server_Id.HasValue)
            {
                global = false;
                // First() throws if the referenced server no longer exists; the environment and
                // deployable lookups behave the same way.
                var sr = DB.Servers_GetServer(v.Server_Id).Servers.First();
                yield return new ServerButtonLink(sr);
            }

            if (v.Environment_Id.HasValue)
            {
                global = false;
                var e = DB.Environments_GetEnvironment(v.Environment_Id).Environments_Extended.First();
                yield return new EnvironmentButtonLink(e);
            }

            if (v.ServerRole_Id.HasValue)
            {
                global = false;
                // The server role and group lookups return one record directly, with no First()
                // call.
                var sr = DB.ServerRoles_GetServerRole(v.ServerRole_Id);
                yield return new ServerRoleButtonLink(sr);
            }

            if (v.ApplicationGroup_Id.HasValue)
            {
                global = false;
                var g = DB.ApplicationGroups_GetApplicationGroup(v.ApplicationGroup_Id);
                // Groups open their edit page in a modal, while applications and deployables use
                // plain links to their overview pages.
                yield return new ModalHyperLink(EditGroupPage.BuildUrl(g.ApplicationGroup_Id), "Group: " + g.ApplicationGroup_Name);
            }

            if (v.Application_Id.HasValue)
            {
                global = false;
                // Applications are read from the cache rather than the database, unlike the other
                // scope lookups.
                var a = ApplicationCache.GetApplication(v.Application_Id.Value);
                yield return new A(ApplicationOverviewPage.BuildUrl(a.Application_Id), "App: " + a.Application_Name);
            }

            if (v.Deployable_Id.HasValue)
            {
                global = false;
                var d = DB.Applications_GetDeployable(v.Deployable_Id).First();
                // The label joins the owning application's name, read from the cache, with the
                // deployable name; an application "Web" with deployable "Api" shows "Dep:
                // Web::Api".
                yield return new A(DeployablesOverviewPage.BuildUrl(d.Application_Id), "Dep: " + ApplicationCache.GetApplication(d.Application_Id).Application_Name + "::" + d.Deployable_Name);
            }

            // "Global" is shown only when no scope id is set, matching the System filter above.
            if (global)
                yield return new Span("Global");
        }
    }
}
