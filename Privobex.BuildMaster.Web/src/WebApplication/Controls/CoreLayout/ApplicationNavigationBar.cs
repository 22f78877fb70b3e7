/*
 * A navigation bar for one application, drawn as a div with content-container and
 * application-navigation-bar classes. Callers set ApplicationId and SelectedCategory. Each render
 * includes the framed-dialog client resource.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;
using BmSecTasks = Privobex.BuildMaster.Web.Security.WebUserContext;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout
{
    public sealed class ApplicationNavigationBar : Div
    {
        public int ApplicationId { get; set; }
        public PrimaryApplicationNavigationCategory? SelectedCategory { get; set; }

        public ApplicationNavigationBar()
        {
            this.Classes.Add("content-container");
            this.Classes.Add("application-navigation-bar");
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            // Asks the page to include the inedojq_frameddialog library resource whenever this bar
            // is rendered.
            yield return PrivobexLibWebCR.inedojq_frameddialog;
        }

        private Li MakeNav(string url, string name, BuildMasterSecuredTask[] tasks)
        {
            object nav;

            if (!tasks.Any(task => BmSecTasks.CanPerformTask(task, null, this.ApplicationId, null, null)))
                nav = new Span(name);
            else
                nav = new A(url, name);

            return new Li(nav);
        }
    }
}
