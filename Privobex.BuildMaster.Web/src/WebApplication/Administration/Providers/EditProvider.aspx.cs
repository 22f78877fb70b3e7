/*
 * Serves a pop-up that either edits an existing provider or creates a new one of a given type,
 * using a provider editor host control. Everything is built in the Init handler. There, the query
 * string supplies the provider id and an optional assembly-qualified provider type, and the host
 * is added to the page and initialized. The handler then sets the title by mode and hooks the save
 * event to close the window.
 */
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Providers;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Web.Controls;
using System;
using System.Web.UI.HtmlControls;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Providers
{
    [Tag("source-control")]
    [Tag("issue-tracking")]
    [Tag("configuration")]
    public sealed class EditProvider : LegacyPopUpPageBase
    {

        /// <summary>
        /// Created in the Init handler and read back for the title and the save event.
        /// </summary>
        private ProviderEditorHost ctlProviderEditorHost = null;

        public EditProvider()
        {
            // Building the controls during Init, before view state and postback events are
            // processed, lets the host restore its state and raise ExtensionSaved on a postback.
            this.Init += new EventHandler(EditProvider_Init);
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] 
                {
                    SecuredTasks.Admin_ManageBasicConfig
                };
            }
        }
        
        private void EditProvider_Init(object sender, EventArgs e)
        {
            int providerId = this.parseQueryStringId("providerId");
            // A missing or empty providerType gives null and selects editing. Type.GetType also
            // returns null for a name it cannot resolve, so such a value leads to editing too.
            Type providerType = !String.IsNullOrEmpty(this.Request.QueryString["providerType"])
                ? Type.GetType(this.Request.QueryString["providerType"])
                : null;

            //
            // host control for configuring a provider
            //
            ctlProviderEditorHost = new SourceControlProviderEditorHost();
            
            //
            // add the controls to the content place holder for display to the user
            //
            this.MainContent.Add(
                new HtmlGenericControl("div") {ID = "divSubH1"},
                ctlProviderEditorHost
            );

            //
            // show the provider that is to be configured
            //
            if (providerType == null)
            {
                ctlProviderEditorHost.Initialize(providerId, providerType);
                // In edit mode the name and type code come from the host after Initialize, so
                // Initialize must run first.
                this.Title = string.Format("Edit {0} {1} Provider", this.ctlProviderEditorHost.ProviderName, ProviderTypes.GetName(this.ctlProviderEditorHost.ProviderTypeCode));
            }
            else
            {
                ctlProviderEditorHost.Initialize(providerId, providerType);
                // In create mode the display name comes from the provider class's
                // ExtensionPropertiesAttribute, giving for example "Create New X" followed by the
                // type name and "Provider".
                this.Title = string.Format("Create New {0} {1} Provider", providerType.GetCustomAttribute<Privobex.BuildMaster.Extensibility.ExtensionPropertiesAttribute>().Name, ProviderTypes.GetName(this.ctlProviderEditorHost.ProviderTypeCode));
            }

            // Once the host reports a save, the window closes, passing true.
            this.ctlProviderEditorHost.ExtensionSaved += (_sender, _e) => CloseWindow(true);
        }

    }
}
