/*
 * Builds one dashboard's controls by reading its gadget rows, then creating four zone divs, each
 * with its own CSS class and filled with the gadgets whose zone number matches. Each gadget's
 * stored XML configuration is turned into a GadgetBase. That gadget makes a full-size control in
 * zones 1 and 4 and a half-size control in any other zone. A gadget that throws while loading or
 * building its control is shown as an error box in its place, so the other gadgets still render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Gadgets;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Displays a dashboard with customizable gadgets.
    /// </summary>
    public sealed partial class DashboardHost : Control
    {
        private int dashboardId;

        // zone 1 and 4 are full width
        // zone 2 and 3 are half-width

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardHost"/> class.
        /// </summary>
        public DashboardHost(int dashboardId, GadgetContext context)
        {
            // The context is passed to every gadget control, so it is checked once here rather
            // than failing later inside a gadget.
            if (context == null)
                throw new ArgumentNullException("context");

            this.dashboardId = dashboardId;
            this.GadgetContext = context;
        }

        /// <summary>
        /// Gets the gadget context.
        /// </summary>
        public GadgetContext GadgetContext { get; private set; }

        /// <summary>
        /// Initializes child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The rows are read once and then filtered separately for each zone; a row whose zone
            // is not 1 to 4 is never displayed.
            var gadgets = StoredProcs.Dashboards_GetGadgets(this.dashboardId).Execute();

            var zone1 = new HtmlGenericControl("div");
            zone1.Attributes.Add("class", "dashboard-zone-1");
            this.AddZoneControls(zone1, 1, gadgets);
            var zone2 = new HtmlGenericControl("div");
            zone2.Attributes.Add("class", "dashboard-zone-2");
            this.AddZoneControls(zone2, 2, gadgets);
            var zone3 = new HtmlGenericControl("div");
            zone3.Attributes.Add("class", "dashboard-zone-3");
            this.AddZoneControls(zone3, 3, gadgets);
            var zone4 = new HtmlGenericControl("div");
            zone4.Attributes.Add("class", "dashboard-zone-4");
            this.AddZoneControls(zone4, 4, gadgets);

            // The zones are passed in zone order, 1 through 4.
            this.Controls.Add(zone1, zone2, zone3, zone4);
        }

        private void AddZoneControls(HtmlGenericControl zone, int zoneNumber, IEnumerable<DashboardGadgets_Extended> gadgets)
        {
            // A zone with no matching rows still yields its div, just empty; gadgets keep the
            // order of the returned rows.
            var gadgetsInZone = gadgets.Where(g => g.Dashboard_Zone == zoneNumber);
            foreach (var gadgetRow in gadgetsInZone)
            {
                var gadgetControl = this.CreateGadgetControl(zoneNumber, gadgetRow);
                zone.Controls.Add(gadgetControl);
            }
        }
        private Control CreateGadgetControl(int zoneNumber, DashboardGadgets_Extended gadgetRow)
        {
            try
            {
                var gadget = (GadgetBase)Persistence.DeserializeFromPersistedObjectXml(gadgetRow.DashboardGadget_Configuration);
                // For example, zone 2 or 3, or any value other than 1 or 4, takes the default
                // half-size branch.
                switch (zoneNumber)
                {
                    case 1:
                    case 4:
                        return gadget.CreateFullSizeGadgetControl(this.GadgetContext);
                    default:
                        return gadget.CreateHalfSizeGadgetControl(this.GadgetContext);
                }
            }
            catch (Exception ex)
            {
                // The heading names the failing gadget from its row, and the paragraph shows the
                // exception message.
                return new InfoBox()
                {
                    BoxType = InfoBox.InfoBoxTypes.Error,
                    Controls = {
                        new HtmlGenericControl("h1") { InnerText = string.Format("Error Displaying {0} Gadget", gadgetRow.DashboardGadget_Name) },
                        new HtmlGenericControl("p") { InnerText = ex.Message }
                        }
                };
            }
        }
    }
}
