/*
 * Shows one extension's components in titled tables, one per component base type, with the tab
 * strip above and a delete button below. The extension is looked up by query-string name ignoring
 * case, and an unknown name throws before anything is rendered. Tables are built in order of base
 * type name, and tables whose base type is one of a fixed set of legacy types get a "(Legacy)"
 * suffix in their title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Extensibility.Configurers;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Extensibility.Scripting;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.Common.WebApplication.Controls;
using Privobex.Extensibility;
using Privobex.Extensibility.OperationProviders;
using Privobex.Ioc;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.Pages.Administration.Extensions
{
    [SecuredTaskRequired(SecuredTask.ManageExtensions)]
    [CanonicalUrl("/administration/extensions/extension")]
    internal sealed class ExtensionDetailsPage : SharedSimplePage
    {
        [QueryStringArgument]
        public string ExtensionName { get; set; }

        public static string BuildUrl(string extensionName) => HttpArgumentProvider.BuildUrl<ExtensionDetailsPage>(Arg(nameof(ExtensionName), extensionName));

        protected override void CreateChildControls()
        {
            this.Title = this.ExtensionName + " Extension";

            var extension = GetExtensions().FirstOrDefault(e => string.Equals(e.Name, this.ExtensionName, StringComparison.OrdinalIgnoreCase));
            if (extension == null)
                throw new InvalidOperationException("Invalid extension name.");

            // Grouping by the base type's simple name, ignoring case, puts every component sharing
            // a base type into one table; groups are sorted by that name.
            var componentGroups = extension.AllComponents
                .GroupBy(c => c.ComponentBaseType.Name, StringComparer.OrdinalIgnoreCase)
                .OrderBy(g => g.Key);

            var mainColumn = new ContentContainer();
            // Filled before the loop because each group's title is checked against it.
            var legacyComponents = new HashSet<Type>();
            InitializeLegacyComponents(legacyComponents);
            mainColumn.Controls.Add(new ExtensionDetailsTabs(extension, ExtensionDetailsTabs.SelectedTab.Components));

            foreach (var group in componentGroups)
            {
                // Rows are ordered by the displayed component name, and a null description becomes
                // an empty cell.
                var table = new StyledTable(
                    from c in @group
                    let componentName = AH.CoalesceString(c.Name, c.ComponentType.Name)
                    orderby componentName
                    select new StyledTableRow(componentName, c.Description ?? string.Empty)
                );

                // A group is never empty, so its first item always has a base type; e.g. a group
                // keyed "ActionBase" whose base type is ActionBase is titled "ActionBase
                // (Legacy)".
                var name = legacyComponents.Contains(group.FirstOrDefault().ComponentBaseType) ? string.Format("{0} (Legacy)", group.Key) : group.Key;

                mainColumn.Controls.Add(new TitledContainer(name, table));
            }

            // The button only opens the delete page in a modal; nothing is deleted from this page.
            var deleteButton = new OpenModalButtonLink(DeleteExtensionPage.BuildUrl(this.ExtensionName), "Delete Extension");
            deleteButton.Classes.Add("button");
            deleteButton.Classes.Add("solid");
            deleteButton.Classes.Add("red");
            mainColumn.Controls.Add(new ActionButtonContainer(deleteButton));

            this.MainContent.Add(
                new Banner(
                    new BannerSection(
                        new Breadcrumb().Add("Administration", AdminOverviewBuildUrl()).Add("Extensions", ExtensionsOverviewPage.BuildUrl()),
                        new H1(this.Title)
                    )
                ),
                mainColumn
            );
        }

        /// <summary>
        /// Adds the seven legacy base types; matching is by exact Type, so a type that derives from
        /// one of these is not counted.
        /// </summary>
        private static void InitializeLegacyComponents(HashSet<Type> legacyComponents)
        {
            legacyComponents.UnionWith(new Type[]
            {
              typeof (ActionBase),
              typeof (BuildImporterBase),
              typeof (ConfigurerBase),
              typeof (ExtensionConfigurerBase),
              typeof (PredicateBase),
              typeof (ScriptTypeBase),
              typeof (VariableBase)
            });
        }
    }
}
