/*
 * Shows an extension's components grouped by component base type, with a button that opens the
 * delete confirmation. The extension is found by case-insensitive name, and each group becomes a
 * titled table of name and description rows. ExtensionDetailsTabs is the tab strip this page
 * shares with the configuration variables page.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Extensibility;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
	[CanonicalUrl("/administration/extensions/extension")]
	internal sealed class ExtensionDetailsPage : BuildMasterSimplePage
	{
		[QueryStringArgument]
		public string ExtensionName { get; set; }

		public static string BuildUrl(string extensionName) => HttpArgumentProvider.BuildUrl<ExtensionDetailsPage>(Arg("ExtensionName", extensionName));

		protected override void CreateChildControls()
		{
			this.Title = this.ExtensionName + " Extension";

			var extension = ExtensionsManager.GetExtensions().FirstOrDefault(e => string.Equals(e.Name, this.ExtensionName, StringComparison.OrdinalIgnoreCase));
			// An unknown name throws instead of rendering an empty page.
			if (extension == null) throw new InvalidOperationException("Invalid extension name.");

			// Grouping ignores case, so base type names differing only in case share one table.
			// Groups are then ordered by that name.
			var grouped = extension.AllComponents
				.GroupBy(c => c.ComponentBaseType.Name, StringComparer.OrdinalIgnoreCase)
				.OrderBy(g => g.Key);

			var contentContainer = new ContentContainer();

			contentContainer.Controls.Add(
				new ExtensionDetailsTabs(extension, ExtensionDetailsTabs.SelectedTab.Components)
			);

			foreach (var componentGroup in grouped)
			{
				// Each row shows the component's Name, falling back to its type's name through
				// AH.CoalesceString, and rows are sorted by the displayed name. A null description
				// renders as an empty cell.
				var table = new StyledTable((
					from c in componentGroup
					let name = AH.CoalesceString(c.Name, c.ComponentType.Name)
					orderby name
					select new StyledTableRow(name, c.Description ?? string.Empty)
				));

				contentContainer.Controls.Add(
					new TitledContainer(
						componentGroup.Key,
						table
					)
				);
			}

			contentContainer.Controls.Add(new ActionButtonContainer(new OpenModalButtonLink(DeleteExtensionPage.BuildUrl(this.ExtensionName), "Delete Extension") { Classes = { "button", "solid", "red" } }));

			this.MainContent.Add(
				new Banner(
					new BannerSection(
						new Breadcrumb
						{
							{ "Administration", AdministrationOverviewPage.BuildUrl() },
							{ "Extensions", ExtensionsOverviewPage.BuildUrl() }
						},
						new H1(this.Title)
					)
				),
				contentContainer
			);
		}

		/// <summary>
		/// The caller's SelectedTab decides which tab is marked as current, so both pages show the
		/// same strip with their own tab highlighted.
		/// </summary>
		internal sealed class ExtensionDetailsTabs : Div
		{
			public ExtensionDetailsTabs(PrivobexExtension extension, SelectedTab selectedTab)
			{
				// The Configuration tab is hidden when the extension declares no configuration
				// variables. As a result, this strip only links to the variables page for
				// extensions that have some.
				this.Controls.Add(
					new UnderlinedTabs(
						new Tab(
							new A(ExtensionDetailsPage.BuildUrl(extension.Name), "Components"),
							selectedTab == SelectedTab.Components
						),
						new Tab(
							new A(ExtensionConfigurationVariablesPage.BuildUrl(extension.Name), "Configuration"),
							selectedTab == SelectedTab.Configuration
						) { Visible = ExtensionConfigurationVariable.GetExtensionVariables(extension.Name).Any() }
					)
				);
			}

			public enum SelectedTab
			{
				Components,
				Configuration,
				LegacyConfigurationProfiles
			}
		}
	}
}
