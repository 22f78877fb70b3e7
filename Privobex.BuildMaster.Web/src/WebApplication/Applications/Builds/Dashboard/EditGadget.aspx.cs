/*
 * Serves a dashboard pop-up that creates a gadget of a type named in the query string, or edits
 * the gadget whose id is given. CreateChildControls picks the mode by whether gadgetId yields a
 * value and initializes a gadget editor host accordingly. It then titles the page and shows the
 * host under its description; a save closes the window.
 */
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using System;
using Privobex.Web.Controls;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds.Dashboard
{
    [Tag("gadgets")]
    public sealed class EditGadget : LegacyPopUpPageBase
    {

        private GadgetBase gadget;

        /// <summary>
        /// Only users allowed to manage build dashboards may open this editor.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] 
                {
                    SecuredTasks.Builds_Dashboard_Manage
                };
            }
        }

        /// <summary>
        /// Null selects create mode below; a value selects edit mode.
        /// </summary>
        private int? GadgetId
        {
            get { return Util.Int.ParseN(Context.Request.QueryString["gadgetId"]); }
        }
        private Type GadgetType
        {
            // The false argument makes an unresolvable type name give null instead of throwing,
            // which the check below turns into an ArgumentException.
            get { return Type.GetType(Context.Request.QueryString["gadgetType"], false); }
        }
        private int DashboardId
        {
            get { return Util.Int.ParseZ(Context.Request.QueryString["dashboardId"]); }
        }
        private int DashboardZone
        {
            get { return Util.Int.ParseZ(Context.Request.QueryString["zone"]); }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var host = new GadgetEditorHost();
            // A save closes the window, passing false.
            host.ExtensionSaved += (s, e) => CloseWindow(false);

            // Create mode requires a type that exists and derives from GadgetBase; anything else
            // stops with "Invalid gadget type."
            if (this.GadgetId == null)
            {
                if (this.GadgetType == null || !typeof(GadgetBase).IsAssignableFrom(this.GadgetType)) throw new ArgumentException("Invalid gadget type.");
                // A fresh instance of the requested type is kept in the gadget field, while the
                // host is initialized from the type itself.
                this.gadget = (GadgetBase)Activator.CreateInstance(this.GadgetType);
                host.Initialize(this.GadgetType);
            }
            else
            {
                host.Initialize(this.GadgetId.Value);
            }

            // With no gadgetId and a gadget named "Build Status", the title reads "Create Build
            // Status Gadget"; with an id it starts with "Edit".
            this.Title = string.Format("{0} {1} Gadget", this.GadgetId == null ? "Create" : "Edit", host.GadgetName);

            this.MainContent.Add(
                new PageHeading { Description = host.GadgetDescription },
                host
            );


        }
    }
}
