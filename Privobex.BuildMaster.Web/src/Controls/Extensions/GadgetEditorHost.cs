/*
 * Hosts the extension editor for a dashboard gadget, either loading an existing gadget's stored
 * configuration by id or starting a new one from a gadget type, and then saving the edited gadget
 * through one create-or-update stored procedure. The loaded gadget row is the shared state between
 * these steps. When the editor was started from a type, that row is absent, so the save passes
 * null for the gadget id and the display sequence.
 */
using System;
using System.Data;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Gadgets;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    using Extensibility = Privobex.BuildMaster.Extensibility;
    using Reflection = Privobex.BuildMaster.Util.Reflection;

    public sealed class GadgetEditorHost : ExtensionEditorHostBase<GadgetBase>
    {
        /// <summary>
        /// Set only by Initialize(int); stays null when the editor was started from a gadget type.
        /// </summary>
        private DataRow gadgetRow = null;

        /// <summary>
        /// Name and description come from the GadgetPropertiesAttribute on the edited extension
        /// type, read through its ExtensionPropertiesAttribute base.
        /// </summary>
        public string GadgetName
        {
            get { return ((Extensibility.ExtensionPropertiesAttribute)Reflection.GetCustomAttribute<GadgetPropertiesAttribute>(this.ExtensionType)).Name; }
        }
        public string GadgetDescription
        {
            get { return ((Extensibility.ExtensionPropertiesAttribute)Reflection.GetCustomAttribute<GadgetPropertiesAttribute>(this.ExtensionType)).Description; }
        }
        protected override string FriendlyExtensionComponentName
        {
            get { return "Gadget"; }
        }

        /// <summary>
        /// Dashboard and zone are read from the current request's query string on each access, not
        /// from the stored row, so a save uses whatever the editing request carries, even for an
        /// existing gadget.
        /// </summary>
        private int DashboardId
        {
            get { return Privobex.BuildMaster.Util.Int.ParseZ(this.Context.Request.QueryString["dashboardId"]); }
        }
        private int DashboardZone
        {
            get { return Privobex.BuildMaster.Util.Int.ParseZ(this.Context.Request.QueryString["zone"]); }
        }
        private int? GadgetId
        {
            get { return (gadgetRow == null) ? null : (int?)this.gadgetRow["Gadget_Id"]; }
        }
        private int? DisplaySequence
        {
            get { return (gadgetRow == null) ? null : (int?)this.gadgetRow["Display_Sequence"]; }
        }

        /// <summary>
        /// Loads the stored row first. An id with no row throws ArgumentException before the base
        /// editor is given the stored configuration text.
        /// </summary>
        public void Initialize(int gadgetId)
        {
            this.gadgetRow = StoredProcs.Dashboards_GetGadget(gadgetId).ExecuteDataRow();

            if (this.gadgetRow == null)
                throw new ArgumentException("Invalid gadget id.");

            base.InitializeExisting(this.gadgetRow["DashboardGadget_Configuration"].ToString());
        }
        public void Initialize(Type gadgetType)
        {
            if (gadgetType == null)
                throw new ArgumentNullException("gadgetType");

            base.InitializeNew(gadgetType);
        }

        /// <summary>
        /// Builds the gadget from the editor's current values, then writes the id, dashboard, zone,
        /// sequence, name, ToString text and persisted XML in one call. The name comes from the
        /// attribute on the gadget's runtime type.
        /// </summary>
        protected override void SaveExtension()
        {
            var gadget = this.CreateExtensionFromExtensionEditor();

            StoredProcs.Dashboards_CreateOrUpdateGadget(
                this.GadgetId,
                this.DashboardId,
                this.DashboardZone,
                this.DisplaySequence,
                ((Privobex.BuildMaster.Extensibility.ExtensionPropertiesAttribute)Reflection.GetCustomAttribute<GadgetPropertiesAttribute>(gadget.GetType())).Name,
                gadget.ToString(),
                Persistence.SerializeToPersistedObjectXml(gadget)
            ).ExecuteNonQuery();
        }

        protected override ExtensionEditorContext CreateEditorContext()
        {
            return ExtensionEditorContext.Empty;
        }
    }
}
