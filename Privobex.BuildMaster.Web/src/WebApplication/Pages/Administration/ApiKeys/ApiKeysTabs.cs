/*
 * Renders the two underlined tabs shared by the API key pages, linking to the key list and the
 * unfiltered access logs, with the caller choosing which tab is highlighted.
 */
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ApiKeys
{
    internal sealed class ApiKeysTabs : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// Exactly one tab is marked selected, by comparing each tab's enum value to the argument.
        /// </summary>
        public ApiKeysTabs(SelectedTab selectedTab)
        {
            this.Controls.Add(
                new UnderlinedTabs(
                    new Tab(new A(ApiKeysOverviewPage.BuildUrl(), "API Keys"), selectedTab == SelectedTab.ApiKeys),
                    new Tab(new A(ApiKeyLogsPage.BuildUrl(), "Access Logs"), selectedTab == SelectedTab.ApiKeyLogs)
                )
            );
        }

        public enum SelectedTab
        {
            ApiKeys,
            ApiKeyLogs
        }
    }
}
