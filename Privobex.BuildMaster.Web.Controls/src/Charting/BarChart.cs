/*
 * Renders charts as an empty div followed by an inline script that calls a wijmo chart plugin on
 * that div. ChartBase holds the series and axis settings and writes them as JavaScript object
 * literals. Each subclass supplies its plugin's client resource and the body of WriteScript.
 * OnPreRender registers that resource with the page, then Render writes the host div and the
 * script that finds it by ClientID. BarChart adds stacking, a fixed height of 200 and both axes.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.IO;
using Privobex.Web.ClientResources;
using Privobex.BuildMaster.Web.Controls.ClientScripting;

namespace Privobex.BuildMaster.Web.Controls.Charting
{
    public abstract class ChartBase : System.Web.UI.Control
    {
        protected ChartBase()
        {
            // Created here because the property has no public setter; callers only add to this
            // list.
            this.SeriesList = new List<ChartDataSeries>();
        }

        public IList<ChartDataSeries> SeriesList { get; private set; }
        public ChartAxisSettings XAxisSettings { get; set; }
        public ChartAxisSettings YAxisSettings { get; set; }

        protected abstract ClientResource ClientScript { get; }

        protected void WriteSeriesList(TextWriter writer)
        {
            // Becomes true after the first series, so commas appear only between entries.
            bool writeSeriesDelimiter = false;
            foreach (var series in this.SeriesList)
            {
                if (writeSeriesDelimiter) { writer.Write(','); }

                writer.WriteLine("{");
                writer.WriteLine("label: \"{0}\",", HttpUtility.JavaScriptStringEncode(series.Label));
                // bool.ToString gives True or False; lowering it yields the script literals true
                // and false.
                writer.WriteLine("legendEntry: {0},", series.ShowInLegend.ToString().ToLower());
                writer.WriteLine("data: {");

                writer.Write("  x: [");
                bool writeItemDelimiter = false;
                // A null DataX is written as an empty array.
                foreach (object item in series.DataX ?? new object[0])
                {
                    // Script Date months count from zero, hence Month - 1 below: month 3, March,
                    // is written as 2.
                    if (writeItemDelimiter) { writer.Write(','); }
                    // Strings are quoted and encoded, dates become script Date objects and booleans
                    // script literals; any other item is written as its text form, unquoted.
                    if (item is string) { writer.Write("\"{0}\"", HttpUtility.JavaScriptStringEncode((string)item)); }
                    else if (item is DateTime) { var d = (DateTime)item; writer.Write("new Date({0},{1},{2},{3},{4},{5},{6})", d.Year, d.Month - 1, d.Day, d.Hour, d.Minute, d.Second, d.Millisecond); }
                    else if (item is bool) { writer.Write((bool)item ? "true" : "false"); }
                    else { writer.Write(item); }

                    writeItemDelimiter = true;
                }
                writer.WriteLine("],");

                writer.Write("  y: [");
                writeItemDelimiter = false;
                foreach (object item in series.DataY ?? new object[0])
                {
                    if (writeItemDelimiter) { writer.Write(','); }
                    // Y items are quoted only when they are strings; every other value is written
                    // as its text form.
                    if (item is string) { writer.Write("\"{0}\"", HttpUtility.JavaScriptStringEncode((string)item)); } else { writer.Write(item); }

                    writeItemDelimiter = true;
                }
                writer.WriteLine("]");

                // WriteLine with a single string does no formatting, so both braces are written;
                // they close data and the series object.
                writer.WriteLine("}}");

                writeSeriesDelimiter = true;
            }
        }
        /// <summary>
        /// Writes one axis as an object literal. A given value sets its auto flag to false and
        /// writes the value; a null value writes only the auto flag as true. Example: Minimum = 0
        /// with the rest null gives autoMin false and min 0, then autoMax, autoMinor and autoMajor
        /// true.
        /// </summary>
        protected void WriteAxisSettings(TextWriter writer, ChartAxisSettings settings)
        {
            writer.WriteLine('{');

            if (settings.Minimum.HasValue)
            {
                writer.WriteLine("autoMin: false,");
                writer.WriteLine("min: {0},", settings.Minimum);
            }
            else
            {
                writer.WriteLine("autoMin: true,");
            }

            if (settings.Maximum.HasValue)
            {
                writer.WriteLine("autoMax: false,");
                writer.WriteLine("max: {0},", settings.Maximum);
            }
            else
            {
                writer.WriteLine("autoMax: true,");
            }

            if (settings.UnitMinor.HasValue)
            {
                writer.WriteLine("autoMinor: false,");
                writer.WriteLine("unitMinor: {0},", settings.UnitMinor);
            }
            else
            {
                writer.WriteLine("autoMinor: true,");
            }

            // This last pair has no trailing comma, so it must stay last in the literal.
            if (settings.UnitMajor.HasValue)
            {
                writer.WriteLine("autoMajor: false,");
                writer.WriteLine("unitMajor: {0}", settings.UnitMajor);
            }
            else
            {
                writer.WriteLine("autoMajor: true");
            }

            writer.WriteLine('}');
        }

        protected abstract void WriteScript(System.IO.TextWriter writer);
        /// <summary>
        /// The empty div is the chart host; the script written next looks it up by this same
        /// ClientID.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            this.WriteScript(writer);
            writer.RenderEndTag();
        }
        protected override void OnPreRender(System.EventArgs e)
        {
            // Registered before rendering, as the script written in Render depends on this
            // resource.
            Privobex.Web.Controls.CExtensions.IncludeClientResourceInPage(this, this.ClientScript);
            base.OnPreRender(e);
        }
    }

    public sealed class BarChart : ChartBase
    {
        public BarChart()
            : base()
        {
        }

        public bool Stacked { get; set; }

        protected override ClientResource ClientScript
        {
            get { return ClientScripts.wijmo_wijbarchart; }
        }
        protected override void WriteScript(System.IO.TextWriter writer)
        {
            // Wrapped in a jQuery ready handler, so the chart is built once the document, host div
            // included, has loaded.
            writer.WriteLine("$(function() {");
            writer.WriteLine("$('#" + this.ClientID + "').wijbarchart({");
            writer.WriteLine("showChartLabels: false,");
            writer.WriteLine("stacked: {0},", this.Stacked.ToString().ToLower());
            writer.WriteLine("height: 200,");

            writer.WriteLine("axis: {");
            writer.WriteLine("x:");
            // ChartAxisSettings is a struct, so an axis that was never set writes every auto flag
            // as true instead of failing on null.
            this.WriteAxisSettings(writer, XAxisSettings);
            // The leading comma separates the x and y axis literals.
            writer.WriteLine(",y:");
            this.WriteAxisSettings(writer, YAxisSettings);
            writer.WriteLine("},");

            writer.WriteLine("seriesList: [");
            this.WriteSeriesList(writer);
            writer.WriteLine("]");

            writer.WriteLine("});");
            writer.WriteLine("});");
        }
    }

    /// <summary>
    /// A null field leaves that setting to the chart's automatic choice; the default value makes
    /// every setting automatic.
    /// </summary>
    public struct ChartAxisSettings
    {
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? UnitMinor { get; set; }
        public double? UnitMajor { get; set; }
    }
    /// <summary>
    /// DataX and DataY are written as two arrays; a null sequence is written as an empty array.
    /// </summary>
    public struct ChartDataSeries
    {
        public string Label { get; set; }
        public bool ShowInLegend { get; set; }
        public System.Collections.IEnumerable DataX { get; set; }
        public System.Collections.IEnumerable DataY { get; set; }
    }
}
