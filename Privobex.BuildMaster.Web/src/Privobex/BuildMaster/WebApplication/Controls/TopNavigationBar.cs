/*
 * Builds the page header's navigation bar, which holds one application tab for the current
 * application, or no application if none can be found.
 */
using System;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Repositories;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.WebApplication.Controls
{
    internal sealed class TopNavigationBar : Div
    {
        public TopNavigationBar()
        {
        }

        /// <summary>
        /// The session value wins. The cookie is read only when the session has no value, and if
        /// both are missing the result is null.
        /// </summary>
        private int? ApplicationId => TryGetSessionValue<int>(SessionKeys.ApplicationId) ?? RequestContext.TryGetCookieValue<int?>(StandardCookies.CurrentApplicationId);

        /// <summary>The header's application navigator, showing the current application.</summary>
        protected override void Initialize() => this.Add(new HeaderApplicationTab(this.ApplicationId is int id ? new ApplicationId(id) : null));
    }
}
