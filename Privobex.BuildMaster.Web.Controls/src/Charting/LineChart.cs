/*
 * Draws a line chart on the client: ClientScript names the wijmo line chart script to load, and
 * WriteScript emits a jQuery ready handler that calls wijlinechart on this control's element with
 * chart labels hidden.
 */
namespace Privobex.BuildMaster.Web.Controls.Charting
{
    using System.IO;
    using Privobex.BuildMaster.Web.Controls.ClientScripting;
    using Privobex.Web.ClientResources;

    public sealed class LineChart : ChartBase
    {
        public LineChart()
        {
        }

        protected override ClientResource ClientScript
        {
            get { return ClientScripts.wijmo_wijlinechart; }
        }

        protected override void WriteScript(TextWriter writer)
        {
            writer.WriteLine("$(function() {");
            writer.WriteLine("$('#" + this.ClientID + "').wijlinechart({");
            writer.WriteLine("  showChartLabels: false,");
            writer.WriteLine("  seriesList: [");

            // The inherited WriteSeriesList fills the seriesList array between the brackets
            // written around it here.
            this.WriteSeriesList(writer);

            writer.WriteLine("  ]");
            writer.WriteLine("});");

            writer.WriteLine("});");
        }
    }
}
