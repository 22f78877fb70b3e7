/*
 * Popup page for creating or editing a dashboard gadget, with both the mode and the target taken
 * from query-string values. If gadgetId is missing, gadgetType has to name a type derived from
 * GadgetBase; otherwise the page throws. A GadgetEditorHost is initialized from either the type or
 * the id, and it supplies the title, the heading description and the editor. A successful save
 * closes the popup window.
 */
using System;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Ext = Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Dashboard
{
    [Tag( "dashboards" )]
    [Tag( "builds" )]
    public sealed class EditGadget : LegacyPopUpPageBase
    {
        private GadgetBase gadget;

        public EditGadget()
        {
        }

        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { BuiltInTasks.ManageTopMenu }; }
        }

        private int? GadgetId
        {
            get { return Util.Int.ParseN( this.Context.Request.QueryString["gadgetId"] ); }
        }
        private Type GadgetType
        {
            get
            {
                var type = Type.GetType( this.Context.Request.QueryString["gadgetType"], false );
                // Type.GetType with throwOnError false gives null for a name it cannot resolve,
                // and types not derived from GadgetBase are also turned into null, which the
                // create path rejects.
                return type != null && typeof(GadgetBase).IsAssignableFrom( type ) ? type : null;
            }
        }
        private int DashboardId
        {
            get { return Util.Int.ParseZ( this.Context.Request.QueryString["dashboardId"] ); }
        }
        private int DashboardZone
        {
            get { return Util.Int.ParseZ( this.Context.Request.QueryString["zone"] ); }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var host = new Ext.GadgetEditorHost();
            // Subscribed before Initialize, so any save raised by the host closes the popup.
            host.ExtensionSaved += ( s, e ) => CloseWindow( false );

            // A missing or unparsable gadgetId selects create mode.
            if ( this.GadgetId == null )
            {
                if ( this.GadgetType == null )
                    throw new ArgumentException( "Invalid gadget type." );

                this.gadget = (GadgetBase)Activator.CreateInstance( this.GadgetType );
                host.Initialize( this.GadgetType );
            }
            else
                host.Initialize( this.GadgetId.Value );

            // With gadgetId present the title reads "Edit ...", otherwise "Create ...", followed
            // by the name the host reports.
            this.Title = string.Format( "{0} {1} Gadget", (this.GadgetId == null) ? "Create" : "Edit", host.GadgetName );

            this.MainContent.Add(
                new PageHeading { Description = host.GadgetDescription },
                host
            );
        }
    }
}
