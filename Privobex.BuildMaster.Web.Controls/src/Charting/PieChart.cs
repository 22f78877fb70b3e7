/*
 * Renders a pie chart through ChartBase. It registers the wijpiechart script and writes a
 * ready-time call that passes only the series list with labels hidden, and ignores the axis
 * settings.
 */
using System.Web.UI;
using System.IO;
using Privobex.Web.ClientResources;
using Privobex.BuildMaster.Web.Controls.ClientScripting;

namespace Privobex.BuildMaster.Web.Controls.Charting
{
    public sealed class PieChart : ChartBase
    {
        public PieChart() : base()
        { }

        protected override ClientResource ClientScript
        {
            get { return ClientScripts.wijmo_wijpiechart; }
        }
        protected override void WriteScript(System.IO.TextWriter writer)
        {
            writer.WriteLine("$(function() {");
            writer.WriteLine("$('#" + this.ClientID + "').wijpiechart({");
            writer.WriteLine("  showChartLabels: false,");
            writer.WriteLine("  seriesList: [");

            // Each series becomes one pie entry, written with its x and y arrays.
            this.WriteSeriesList(writer);

            writer.WriteLine("  ]");
            writer.WriteLine("});");
            writer.WriteLine("});");
        }
    }
}
