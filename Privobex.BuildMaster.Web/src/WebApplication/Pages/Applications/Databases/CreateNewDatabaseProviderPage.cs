/*
 * Shows a modal where the user chooses which kind of database connection to create, from the
 * database connection components found in installed extensions. CreateChildControls lists those
 * components by name and hands them to a private pick list, which renders one link per component
 * that leads to the connection edit page. When no extension supplies such a component, the modal
 * shows an explanation and a link to the extensions page instead.
 */
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.DatabaseConnections;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Extensibility;
using Privobex.Extensibility.DatabaseConnections;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Databases
{
    [ModalPage]
    [PageTitle("Create New Database Connection")]
    [ApplicationCanonicalUrl("/databases/new-provider")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ApplicationSettings)]
    [Tag("databases")]
    internal sealed class CreateNewDatabaseProviderPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Builds this page's URL for the given application; the application ID is the only
        /// argument.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<CreateNewDatabaseProviderPage>(applicationId);
        }

        /// <summary>
        /// Returns the edit page URL for the current application, used as each pick-list item's
        /// link target.
        /// </summary>
        private string GetNavigateUrl(ExtensionComponent component)
        {
            return Pages.Databases.EditDatabaseProviderPage.BuildUrl(base.ApplicationId);
        }
        protected override void CreateChildControls()
        {
            // Finds every extension component derived from DatabaseConnection and sorts them by
            // name, so items appear alphabetically (for example "MySQL" before "SQL Server").
            var sources = ExtensionsManager.GetComponentsByBaseClass<DatabaseConnection>()
                .OrderBy(c => c.Name)
                .ToList();

            // With nothing to pick, the list is replaced by a message, and the method returns
            // early so no empty pick list is added.
            if (sources.Count == 0)
            {
                // The extensions link uses the "_top" target so it opens in the whole browser
                // window rather than inside the modal frame.
                base.MainContent.Add(
                    new InfoBox
                    {
                        BoxType = InfoBoxType.Information,
                        Controls =
                        {
                            new P("There are no database providers in any currently installed extensions."),
                            new P("Visit the ", new A("extensions page") { Href = ExtensionsOverviewPage.BuildUrl(), Target = "_top" }, " in BuildMaster administration to install an extension.")
                        }
                    },
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
                return;
            }

            // The close button is added in both branches so the modal can always be dismissed.
            base.MainContent.Add(
                new BoxedIconPickList
                {
                    ItemCollectionSource = sources,
                    GetItemNavigateUrl = p => GetNavigateUrl(p)
                },
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// Pick list that renders each component as a link showing its name, with its description
        /// as a hover tooltip.
        /// </summary>
        private sealed class BoxedIconPickList : ItemPickList<ExtensionComponent>
        {
            public BoxedIconPickList()
            {
                GetItemTitle = c => c.Name;
                GetItemDescription = c => c.Description;
            }

            /// <summary>
            /// A null source renders nothing; otherwise the method adds one link per item, followed
            /// by a clearing div.
            /// </summary>
            protected override void Initialize()
            {
                if (ItemCollectionSource == null)
                    return;

                foreach (var item in ItemCollectionSource)
                {
                    this.Controls.Add(CreateBoxedIcon(item));
                }

                // "clear: left" makes any content after the list start below left-floated items.
                this.Controls.Add(new Div { Style = "clear: left;" });
            }
            /// <summary>
            /// Builds the anchor for one item: base CSS class plus any extra class from
            /// GetAdditionalCssClass, a title div, the item's URL, and "_top" as target when
            /// NavigateParent is set.
            /// </summary>
            private A CreateBoxedIcon(ExtensionComponent item)
            {
                var a = new A
                {
                    Class = "bmBoxedIconPickList-item " + (this.GetAdditionalCssClass != null ? this.GetAdditionalCssClass(item) : ""),
                    Controls =
                    {
                        new Div { Class = "bmBoxedIconPickList-title",InnerHtml= GetItemTitle(item) },
                    },
                    Href = this.GetItemNavigateUrl(item),
                    Target = this.NavigateParent ? "_top" : ""
                };

                // The description goes into the HTML title attribute, so browsers show it as a
                // tooltip rather than as visible text.
                a.Attributes.Add("title", GetItemDescription(item));

                return a;
            }
        }
    }
}
