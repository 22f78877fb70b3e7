/*
 * Shows a modal picker of the provider component types from installed extensions whose provider
 * type code matches the ProviderTypeCode query argument. The matching components are sorted by
 * name and drawn as boxed links by the nested pick list. Each link leads to the provider editor
 * for that component type. Which info box appears depends on whether any component matched: a
 * warning pointing to the extensions page when none did, otherwise a note about installing more.
 */
using System.Linq;
using System.Web.UI.WebControls;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Web.Controls;

using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Common;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

#pragma warning disable CS0612 // Type or member is obsolete

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Providers
{
    /// <summary>
    /// Lets the user pick the type of a new provider.
    /// </summary>

    [CanonicalUrl("/administration/providers/new")]
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.Admin_ConfigureBuildMaster)]
    [Tag("source-control")]
    [Tag("issue-tracking")]
    internal class SelectNewProviderTypePage : BuildMasterPage
    {
        public static string BuildUrl(string providerTypeCode)
        {
            return HttpArgumentProvider.BuildUrl<SelectNewProviderTypePage>(Arg("ProviderTypeCode", providerTypeCode));
        }

        [QueryStringArgument]
        public string ProviderTypeCode { get; set; }

        protected override void CreateChildControls()
        {
            // The type name is reused in the title and in both info box texts.
            var providerTypeName = ProviderTypes.GetName(this.ProviderTypeCode);

            this.Title = "Create New " + providerTypeName + " Provider";

            this.MainContent.Add(
                new PageHeading
                {
                    Description = GetPageDescription()
                }
            );

            // Keeps only components whose derived type code equals the requested one, so a picker
            // opened for source control lists no issue tracking providers.
            var availableProviders = ExtensionsManager.GetComponentsByBaseClass<ProviderBase>()
                .Where(p => Util.Providers.GetProviderTypeCode(p.ComponentType, false) == this.ProviderTypeCode)
                .OrderBy(p => p.Name)
                .ToList();

            // The links set Target to _top, so the extensions page opens in the whole browser
            // window rather than inside the modal.
            this.MainContent.Add(
                new InfoBox(InfoBoxType.Warning, "There are no ", providerTypeName," Providers in any currently installed extensions.", new Element("br"), "Visit the ", new A(ExtensionsOverviewPage.BuildUrl(),"Extensions page") { Target = "_top" }, " to install a new provider type.")
                {
                    // This warning and the note below are exclusive: exactly one is visible,
                    // depending on whether the list is empty.
                    Visible = !availableProviders.Any()
                },
                new BoxedIconPickList
                {
                    ItemCollectionSource = availableProviders,
                    GetItemNavigateUrl = p => GetNavigateUrl(p)
                },
                new InfoBox
                {
                    Visible = availableProviders.Any()
                }.AddNodes(
                    new P("Visit the ",new A(ExtensionsOverviewPage.BuildUrl(),"Extensions page") { Target = "_top" }, " to install additional ", providerTypeName, " provider types.")
                ),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Builds the editor URL from the component type, where the overview page builds it from an
        /// existing provider's id.
        /// </summary>
        private string GetNavigateUrl(ExtensionComponent component)
        {
            return EditProviderPage.BuildUrl(component.ComponentType);
        }

        /// <summary>
        /// Returns a fixed description for the two known type codes and an empty string for any
        /// other.
        /// </summary>
        private string GetPageDescription()
        {
            if (this.ProviderTypeCode == ProviderTypes.SourceControl)
            {
                return "These providers allow BuildMaster to integrate with various source control platforms to facilitate automated builds.";
            }
            else if (this.ProviderTypeCode == ProviderTypes.IssueTracking)
            {
                return "These providers allow BuildMaster to integrate with various issue tracking systems to tie issues to your releases.";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Renders each item as a linked box holding its title, with the description as a tooltip,
        /// and ends the list with a div styled clear: left.
        /// </summary>
        private sealed class BoxedIconPickList : ItemPickList<ExtensionComponent>
        {
            /// <summary>
            /// By default the title and description come from the component's name and description.
            /// </summary>
            public BoxedIconPickList()
            {
                this.GetItemTitle = c => c.Name;
                this.GetItemDescription = c => c.Description;
            }

            protected override void Initialize()
            {
                // With no source, nothing is added, not even the trailing clearing div.
                if (this.ItemCollectionSource == null)
                    return;

                foreach (var item in this.ItemCollectionSource)
                {
                    this.Controls.Add(CreateBoxedIcon(item));
                }

                this.Controls.Add(
                    new Div
                    {
                        Style = "clear: left;"
                    }
                );
            }

            private A CreateBoxedIcon(ExtensionComponent item)
            {
                // The class is the base box class plus any extra class from GetAdditionalCssClass;
                // when that callback is unset, only a trailing space follows. Target is _top when
                // NavigateParent is set and empty otherwise.
                var link = new A
                {
                    Class = "bmBoxedIconPickList-item " + (this.GetAdditionalCssClass != null ? this.GetAdditionalCssClass(item) : ""), 
                    Href = this.GetItemNavigateUrl(item),
                    Target = (this.NavigateParent ? "_top" : ""),
                    Controls =
                    {
                        new Div
                        {
                            Class = "bmBoxedIconPickList-title",
                            InnerHtml = this.GetItemTitle(item)
                        }
                    }
                };

                link.Attributes.Add("title", this.GetItemDescription(item));
                
                return link;
            }
        }
    }
}
#pragma warning restore CS0612 // Type or member is obsolete
