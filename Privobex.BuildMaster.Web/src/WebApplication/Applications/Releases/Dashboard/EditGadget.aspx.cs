/*
 * Creates or edits one dashboard gadget in a pop-up page, and closes the window once the editor
 * raises its saved event. A gadgetId in the query string selects edit mode. Without one, the page
 * needs a gadgetType naming a type that derives from GadgetBase, and it initializes the editor
 * from that type. The title and heading are read from the editor only after it has been
 * initialized.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility.Gadgets;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases.Dashboard
{
    [Tag("gadgets")]
    [Tag("releases")]
    public sealed class EditGadget : LegacyPopUpPageBase
    {
        private GadgetBase gadget;

        public EditGadget()
        {
        }

        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTasks.Application_Manage }; }
        }

        /// <summary>
        /// Each access parses the query string again. A null result picks the create path in
        /// CreateChildControls.
        /// </summary>
        private int? GadgetId
        {
            get { return Int.ParseN(this.Context.Request.QueryString["gadgetId"]); }
        }
        private Type GadgetType
        {
            get
            {
                string gadgetTypeValue = this.Context.Request.QueryString["gadgetType"];
                // Passing false makes an unknown type name yield null rather than throw, so the
                // null check in CreateChildControls can reject it.
                return Type.GetType(gadgetTypeValue, false);
            }
        }
        private int DashboardId
        {
            get { return Int.ParseZ(this.Context.Request.QueryString["dashboardId"]); }
        }
        private int DashboardZone
        {
            get { return Int.ParseZ(this.Context.Request.QueryString["zone"]); }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var gadgetEditor = new GadgetEditorHost();

            // Closes the pop-up as soon as the editor saves the gadget.
            gadgetEditor.ExtensionSaved += (s, e) =>
                {
                    this.CloseWindow(false);
                };

            if (this.GadgetId == null)
            {
                // Rejects a missing type name, an unknown type, or a type that does not derive
                // from GadgetBase before any instance is created.
                if (this.GadgetType == null || !typeof(GadgetBase).IsAssignableFrom(this.GadgetType))
                    throw new ArgumentException("Invalid gadget type.");

                this.gadget = (GadgetBase)Activator.CreateInstance(this.GadgetType);
                gadgetEditor.Initialize(this.GadgetType);
            }
            else
            {
                gadgetEditor.Initialize(this.GadgetId.Value);
            }

            // Must run after Initialize because GadgetName comes from the editor. For example, a
            // new gadget whose editor reports the name "Chart" gives the title "Create Chart
            // Gadget".
            this.Title = string.Format("{0} {1} Gadget", this.GadgetId == null ? "Create" : "Edit", gadgetEditor.GadgetName);

            this.MainContent.Add(
                new PageHeading { Description = gadgetEditor.GadgetDescription },
                gadgetEditor
            );
        }
    }
}
