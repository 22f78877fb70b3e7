using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Operations.BuildMaster;
using Privobex.BuildMaster.Web.Controls.Charting;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Xunit;
using BmValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>Controls of 001 that screens use, fed from the schema's database (tests/run sets the program's setting to it).</summary>
    public class ControlsOnSchemaTests
    {
        /// <summary>A page that holds the given controls in its form and writes the scripts they ask for in its head.</summary>
        private sealed class HostPage : Page, IClientResourceHost
        {
            private readonly ClientResourceManager resources = new ClientResourceManager();
            private readonly Control[] controls;

            public HostPage(params Control[] controls) => this.controls = controls;

            public void IncludeClientResource(IClientResource resource) => this.resources.IncludeClientResource(resource);

            protected override void OnInit(System.EventArgs e)
            {
                this.Controls.Add(new ResourceTags(this.resources));
                var form = new HtmlForm { ID = "form" };
                this.Controls.Add(form);
                foreach (var control in this.controls)
                    form.Controls.Add(control);
                base.OnInit(e);
            }

            private sealed class ResourceTags : Control
            {
                private readonly ClientResourceManager resources;
                public ResourceTags(ClientResourceManager resources) => this.resources = resources;
                protected override void Render(HtmlTextWriter writer) => this.resources.Render(writer);
            }
        }

        [Fact]
        public void BarChart_ChartsApplicationsReadFromTheDatabase()
        {
            var name = "chart\"" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = DB.Applications_CreateApplication(name);
            var apps = DB.Applications_GetApplications(null).Where(a => a.Application_Id == id).ToList();
            var chart = new BarChart { ID = "chart", Stacked = true, YAxisSettings = new ChartAxisSettings { Minimum = 0 } };
            chart.SeriesList.Add(new ChartDataSeries
            {
                Label = "Applications",
                ShowInLegend = true,
                DataX = apps.Select(a => a.Application_Name).ToList(),
                DataY = apps.Select(a => a.Application_Id).ToList()
            });

            var html = System.Text.RegularExpressions.Regex.Replace(PageHost.Get(new HostPage(chart)), @">\s+<", "><");

            Assert.Contains("<div id=\"chart\"></div><script type=\"text/javascript\">", html);
            Assert.Contains("$('#chart').wijbarchart({", html);
            Assert.Contains("stacked: true,", html);
            Assert.Contains("min: 0,", html);
            Assert.Contains("x: [\"" + name.Replace("\"", "\\\"") + "\"],", html);
            Assert.Contains("y: [" + id + "]", html);
            // The chart's script comes after the scripts it needs, each once.
            int raphael = html.IndexOf("raphael-min.js");
            int core = html.IndexOf("jquery.wijmo.wijchartcore.min.js");
            int bar = html.IndexOf("jquery.wijmo.wijbarchart.min.js");
            Assert.True(raphael >= 0 && raphael < core && core < bar, html);
            Assert.Equal(core, html.LastIndexOf("jquery.wijmo.wijchartcore.min.js"));
        }

        /// <summary>The editor a plan argument gets by default, opened on a property of one of the product's operations.</summary>
        private sealed class PlainArgumentEditor : OperationArgumentEditor
        {
            public PlainArgumentEditor(System.Reflection.PropertyInfo property) : base(property) { }
        }

        [Fact]
        public void OperationArgumentEditors_WriteLabelPlaceholderAndBinding()
        {
            var plain = new PlainArgumentEditor(typeof(RestartServerOperation).GetProperty(nameof(RestartServerOperation.GracePeriodSeconds)));
            var path = new FilePathArgumentEditor(typeof(PathArguments).GetProperty(nameof(PathArguments.Source)));

            var plainHtml = plain.GetFormField().ToString();
            var pathHtml = path.GetFormField().ToString();

            Assert.Contains("<label class=\"label\">Restart after:</label>", plainHtml);
            Assert.Matches("<input type=\"text\" placeholder=\"default \\(immediately\\)\" data-bind=\"planargvalue: GracePeriodSeconds\"", plainHtml);
            Assert.Contains("<label class=\"label\">Source:</label>", pathHtml);
            Assert.Contains("data-bind=\"planargvalue: Source, filebrowser: { files: true }\"", pathHtml);
            Assert.Contains("Files &amp; folders", pathHtml);
        }

        private sealed class PathArguments
        {
            [FilePathEditor(IncludeFiles = true)]
            [System.ComponentModel.Description("Files &amp; folders")]
            public string Source { get; set; }
        }

        /// <summary>A settings form: a validating text box for a whole number and a Save button that keeps the value only when the page is valid.</summary>
        private sealed class NumberPage : Page
        {
            public BmValidatingTextBox Box { get; } = new BmValidatingTextBox { ID = "count", Required = true, Type = ValidationDataType.Integer };
            public string Saved { get; private set; }

            protected override void OnInit(System.EventArgs e)
            {
                var form = new HtmlForm { ID = "form" };
                this.Controls.Add(form);
                var save = new Button { ID = "save", Text = "Save" };
                save.Click += (s, a) => { if (this.IsValid) this.Saved = this.Box.Text; };
                form.Controls.Add(this.Box);
                form.Controls.Add(save);
                base.OnInit(e);
            }
        }

        private static NumberPage Save(string value)
        {
            var page = new NumberPage { EnableViewStateMac = false, EnableEventValidation = false };
            PageHost.Post(page, new NameValueCollection { { "__EVENTTARGET", "" }, { "count", value }, { "save", "Save" } });
            return page;
        }

        [Fact]
        public void ValidatingTextBox_PostBack_SavesOnlyAWholeNumber()
        {
            Assert.Equal("42", Save("42").Saved);
            Assert.Null(Save("4x2").Saved);
            Assert.Null(Save("").Saved);
        }
    }
}
