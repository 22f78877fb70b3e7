using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Gadgets;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public sealed partial class DashboardHost
    {
        private readonly bool editMode;

        /// <summary>
        /// The dashboard, in edit mode with a link to edit each gadget and one to add a gadget to each
        /// zone (the edit pages' AddGadget and EditGadget, beside them).
        /// </summary>
        public DashboardHost(int dashboardId, GadgetContext context, bool editMode)
            : this(dashboardId, context)
        {
            this.editMode = editMode;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (!this.editMode)
                return;

            this.EnsureChildControls();
            var gadgets = StoredProcs.Dashboards_GetGadgets(this.dashboardId).Execute();
            for (int zoneNumber = 1; zoneNumber <= 4; zoneNumber++)
            {
                // The zones are the first four children, each holding its gadgets' controls in the rows' order.
                var zone = this.Controls[zoneNumber - 1];
                var zoneGadgets = gadgets.Where(g => g.Dashboard_Zone == zoneNumber).ToList();
                for (int i = zoneGadgets.Count - 1; i >= 0; i--)
                {
                    zone.Controls.AddAt(i + 1, CreateLink(
                        "Edit " + zoneGadgets[i].DashboardGadget_Name,
                        "EditGadget.aspx?gadgetId=" + zoneGadgets[i].Gadget_Id + "&zone=" + zoneNumber + "&dashboardId=" + this.dashboardId
                    ));
                }

                zone.Controls.Add(CreateLink("Add Gadget", "AddGadget.aspx?zone=" + zoneNumber + "&dashboardId=" + this.dashboardId));
            }
        }

        private static Control CreateLink(string text, string url)
        {
            var link = new HtmlAnchor { HRef = url, InnerText = text };
            link.Attributes["class"] = "dashboard-edit-link";
            var div = new HtmlGenericControl("div");
            div.Controls.Add(link);
            return div;
        }
    }
}
