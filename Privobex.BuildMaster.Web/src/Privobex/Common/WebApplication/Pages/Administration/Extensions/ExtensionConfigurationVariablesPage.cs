/*
 * Lists the configuration variables an extension declares and the stored values behind them, as an
 * editable table. The extension name from the query string is checked against the loaded
 * extensions first, and an unknown name stops rendering with an exception. Each declared variable
 * becomes zero or more rows: a placeholder Global row when no global value is stored, then one row
 * per non-empty stored value with its scopes expanded to links. Edit links open a modal and delete
 * buttons call the static Ajax method. Both edit links and delete buttons refresh the table when
 * they close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Html;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables;
using Privobex.Common.WebApplication.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.Pages.Administration.Extensions
{
    [SecuredTaskRequired(SecuredTask.ManageExtensions)]
    [CanonicalUrl("/administration/extensions/extension/variables")]
    internal sealed class ExtensionConfigurationVariablesPage : SharedSimplePage
    {
        [QueryStringArgument]
        public string ExtensionName { get; set; }

        public static string BuildUrl(string extensionName) => HttpArgumentProvider.BuildUrl<ExtensionConfigurationVariablesPage>(Arg(nameof(ExtensionName), extensionName));


        protected override void CreateChildControls()
        {
            this.Title = ExtensionName + " Extension Configuration Variables";

            // The name match ignores case, so "MyExt" and "myext" find the same extension.
            var extension = ExtensionsManager.GetExtensions().FirstOrDefault(e => string.Equals(e.Name, this.ExtensionName, StringComparison.OrdinalIgnoreCase));
            if (extension == null)
                throw new InvalidOperationException("Invalid extension name.");

            // Each declared variable is paired with its stored records, and each record is wrapped
            // as a BuildMasterVariable so scope, value and sensitivity can be read while the raw
            // record keeps the ids used for links and deletion.
            var componentVariables = ExtensionConfigurationVariable.GetExtensionVariables(this.ExtensionName)
                .Select(
                    ecv => new
                    {
                        Name = ecv.Name,
                        DefaultValue = ecv.DefaultValue,
                        ConfigVariables = ecv.GetConfigurationVariables().Select(cv => new { Variable = new BuildMasterVariable(cv), Data = cv }).ToList()
                    }
                ).ToList();

            var tblVariables = new StyledTable(new StyledTableHeaderRow("Name", "Value", "Scope", ""))
            {
                ID = "tblVariables"
            };

            foreach (var variable in componentVariables)
            {
                // Stays null when no stored record has Global scope; the null-conditional below
                // then gives null, so the placeholder row is shown.
                var globalVariable = variable.ConfigVariables.FirstOrDefault(v => v.Variable.Scope == BuildMasterVariableScope.Global);
                // An empty or missing global value gets a row showing the declared default, or
                // "not set" when there is none, so a global value can be entered; the edit link
                // passes null in place of a record id.
                if (string.IsNullOrEmpty(globalVariable?.Variable.UnprocessedValue))
                {
                    tblVariables.Rows.Add(
                        new StyledTableRow(
                            new ModalHyperLink(EditExtensionConfigurationVariablePage.BuildUrl(variable.Name, null, false), "$" + variable.Name)
                            {
                                UpdateOnClose = tblVariables
                            },
                            new I(variable.DefaultValue ?? "not set"),
                            new InlineButtonContainer("Global"),
                            ""
                        )
                    );
                }

                // Sorted by name text and then by scope, so records of one name are listed in
                // scope order.
                foreach (var config in variable.ConfigVariables.OrderBy(v => v.Variable.Name.ToString()).ThenBy(v => v.Variable.Scope))
                {
                    // Empty stored values are skipped here, so an empty global record appears only
                    // as the placeholder row above and not twice.
                    if (string.IsNullOrEmpty(config.Variable.UnprocessedValue))
                        continue;

                    tblVariables.Rows.Add(
                        new StyledTableRow(
                            new ModalHyperLink(EditExtensionConfigurationVariablePage.BuildUrl(variable.Name, config.Data.Variable_Id, false), "$" + variable.Name)
                            {
                                UpdateOnClose = tblVariables
                            },
                            config.Variable.Sensitive ? (object)new I("(hidden)") : config.Variable.UnprocessedValue,
                            new InlineButtonContainer(ExpandScopes(config.Data)) { Small = true },
                            new ActionButtonContainer(new SmallDeleteActionButton(ActionHandlerDirective.Create<int>(DeleteVariable, config.Data.Variable_Id), "Deleting a variable may affect plan executions. Are you sure you want to delete this variable?")
                            {
                                UpdateOnClose = tblVariables
                            })
                        )
                    );
                }
            }

            this.MainContent.Add(
                new Banner(
                    new BannerSection(
                        new Breadcrumb().Add("Administration", AdminOverviewBuildUrl()).Add("Extensions", ExtensionsOverviewPage.BuildUrl()),
                        new H1(this.Title)
                    )
                ),
                new ContentContainer(
                    new ExtensionDetailsTabs(extension, ExtensionDetailsTabs.SelectedTab.Configuration),
                    InfoBox.Info(
                        new P(
                            $"The {this.ExtensionName} extension offers configuration through variables. Editing the values on this page will simply ",
                            "create or update ",
                            new A(SystemVariablesOverviewPage.BuildUrl(), "configuration variables"),
                            "."
                        )
                    ),
                    tblVariables
                )
            );
        }

        /// <summary>
        /// Target of the row delete buttons; it removes the stored record by id only and leaves the
        /// extension's declaration in place.
        /// </summary>
        [AjaxMethod]
        private static void DeleteVariable(int id) => DB.Variables_DeleteVariable(id);

        /// <summary>
        /// Yields one link per scope id set on the record, in the fixed order server, environment,
        /// server role, application group, deployable. A record with both server and environment
        /// ids yields a server link then an environment link and no Global label. As an iterator it
        /// runs its database lookups only while the button container enumerates it.
        /// </summary>
        private static IEnumerable<object> ExpandScopes(global::Privobex.BuildMaster.Data.Tables.Variables v)
        {
            // Cleared by any scope id that is set, so the Global label is yielded only when all
            // five are null.
            var global = true;

            if (v.Server_Id != null)
            {
                global = false;
                var server = DB.Servers_GetServer(v.Server_Id).Servers.First();
                yield return new ServerButtonLink(server);
            }

            if (v.Environment_Id != null)
            {
                global = false;
                var env = DB.Environments_GetEnvironment(v.Environment_Id).Environments_Extended.First();
                yield return new EnvironmentButtonLink(env);
            }

            if (v.ServerRole_Id != null)
            {
                global = false;
                var role = DB.ServerRoles_GetServerRole(v.ServerRole_Id);
                yield return new ServerRoleButtonLink(role);
            }

            if (v.ApplicationGroup_Id != null)
            {
                global = false;
                var group = DB.ApplicationGroups_GetApplicationGroup(v.ApplicationGroup_Id);
                yield return new ModalHyperLink(EditGroupPage.BuildUrl(group.ApplicationGroup_Id), "Group: " + group.ApplicationGroup_Name);
            }

            if (v.Deployable_Id != null)
            {
                global = false;
                var dep = DB.Applications_GetDeployable(v.Deployable_Id).First();
                yield return new A(DeployablesOverviewPage.BuildUrl(dep.Application_Id), "Dep: " + dep.Application_Name);
            }

            if (global)
                yield return new Span("Global");
        }
    }
}
