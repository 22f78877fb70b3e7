/*
 * Modal administration page where the server membership of one environment is edited, with the
 * environment taken from the EnvironmentId query string. It loads the environment, offers a
 * multi-server selector pre-filled with its current servers, and on Save writes the selected
 * server IDs as CSV to that environment, invalidates the web user context cache and closes the
 * modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web.Controls;using Privobex.Web.Controls.ButtonLinks;using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.EnvironmentsManage)]
    [CanonicalUrl("/administration/environments/environment-servers")]
    [AlternateUrl("/administration/environments/environmentservers",CopyQueryString=true,RedirectType=RedirectType.MovedPermanently_301)]
    internal sealed class EnvironmentServersPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        public static string BuildUrl(int environmentId)
        {
            return HttpArgumentProvider.BuildUrl<EnvironmentServersPage>( Arg("EnvironmentId",environmentId));
        }

        protected override void CreateChildControls()
        {
            DB.Servers_GetServers( onlyAgentServers: Privobex.Data.YNIndicator.Yes );
            var environment = DB.Environments_GetEnvironment( EnvironmentId );
            var environmentInfo = environment.Environments_Extended.FirstOrDefault();
            // An environment with no extended row is treated as not found, and the exception stops
            // the page from being built.
            if( environmentInfo == null )
            {
                throw new InvalidOperationException( "Specified environment was not found." );
            }

            this.Title = "Edit Servers in " + environmentInfo.Environment_Name;
            // Agent servers are left out of the choices offered.
            var txtServersInEnvironment = new MultipleServerSelector( environment.Servers, excludeAgentServers: true );           

            var btnSubmit = new PostBackButtonLink { InnerText = "Save" };
            // The handler uses the selector's CSV at the time the button is clicked.
            btnSubmit.Click += ( s, e ) =>
                {
                    DB.Environments_CreateOrUpdateEnvironment( environment_Name: null, environment_ServerIds_Csv: txtServersInEnvironment.SelectedServerIdsCsv, environment_Order: null, environment_DefaultReleaseNumber: null, environment_Options: null, environment_Id: EnvironmentId );
                    Web.Security.WebUserContext.InvalidateCache();
                    this.CloseModalWindow();
                };

            this.MainContent.Add
            (
                new SlimFormField( "Servers in environment:", txtServersInEnvironment ),
                new ActionButtonContainer( btnSubmit, new CloseModalButtonLink() )
            );
        }
    }
}
