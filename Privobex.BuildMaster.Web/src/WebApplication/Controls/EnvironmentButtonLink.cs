/*
 * Creates a grey button link to an environment's page, from either an explicit address and text or
 * one of two environment record types.
 */
using Privobex.BuildMaster.Data.Tables;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public class EnvironmentButtonLink : ButtonLink
    {
        public EnvironmentButtonLink()
        {
        }

        public EnvironmentButtonLink(string href, string text)
            :base(href, text)
        {
        }

        /// <summary>
        /// Builds the link from the record's id and uses the record's name as the text; the next
        /// constructor does the same for the merged server-role record.
        /// </summary>
        public EnvironmentButtonLink(Environments_Extended environment)
            : this(WebApplication.Pages.Infrastructure.Environments.EnvironmentPage.BuildUrl(environment.Environment_Id), environment.Environment_Name)
        {
        }
        public EnvironmentButtonLink(ServerRolesEnvironments_Merged environment)
            : this(WebApplication.Pages.Infrastructure.Environments.EnvironmentPage.BuildUrl(environment.Environment_Id), environment.Environment_Name)
        {
        }

        protected override void Initialize()
        {
            // The grey class is added after the base initialization, on top of whatever classes
            // the base set up.
            base.Initialize();
            this.Classes.Add("grey");
        }
    }
}
