/*
 * Renders the row of tabs shared by the reference pages, with one tab per page; the tab that
 * matches the given SelectedTab is shown as selected.
 */
using Privobex.BuildMaster.Web.WebApplication.Pages.Reference.Functions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Reference.Operations;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Reference
{
    internal sealed class ReferenceTabs : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// Each value is compared with one tab in the constructor, so a value added here without a
        /// matching tab leaves every tab unselected.
        /// </summary>
        public enum SelectedTab
        {
            Overview,
            Operations,
            Functions,
            Api
        }

        public ReferenceTabs(SelectedTab selected)
        {
            this.Controls.Add(
                new UnderlinedTabs(
                    new Tab(new A(ReferenceOverviewPage.BuildUrl(), "Reference Overview"), selected == SelectedTab.Overview),
                    new Tab(new A(OperationsListingPage.BuildUrl(), "Operations"), selected == SelectedTab.Operations),
                    new Tab(new A(FunctionsListingPage.BuildUrl(), "Functions"), selected == SelectedTab.Functions),
                    new Tab(new A(ApiReferencePage.BuildUrl(), "API"), selected == SelectedTab.Api)
                )
            );
        }
    }
}
