/*
 * Renders the tab strip for a set of environments: one nav link per environment followed by each
 * EnvironmentTab's panel. Environments must be set before rendering, because the nav loop
 * enumerates it directly. Tabs is rendered through RenderChildren in list order, so its order
 * should follow Environments for links and panels to line up.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Web.Controls.DeploymentPlans
{
    public sealed class EnvironmentTabContainer : Control
    {
        public IEnumerable<Privobex.BuildMaster.Data.Tables.Environments> Environments { get; set; }
        public List<EnvironmentTab> Tabs { get; private set; }

        public EnvironmentTabContainer()
        {
            this.Tabs = new List<EnvironmentTab>();

            // A fixed ID, which the builder's client script targets through ClientID and modal
            // links use as their refresh target.
            this.ID = "environment-tabs";
            this.EnableViewState = false;
        }

        protected override void CreateChildControls()
        {
            foreach (var t in this.Tabs)
                this.Controls.Add(t);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(@"<div id=""" + this.ClientID + @""" class=""ui-tabs ui-widget ui-widget-content ui-corner-all"">");
            writer.WriteLine(@"<ul id=""ctlEnvironments"" class=""ui-tabs-nav ui-helper-reset ui-helper-clearfix ui-widget-header ui-corner-all"">");

            foreach (var environment in this.Environments)
            {
                // The href anchor uses the same FormatId as the tab panel's div id, which is what
                // links each nav item to its panel; the visible name is HTML-encoded, while the
                // item id uses the numeric environment id.
                writer.WriteLine(@"<li id=""environment-{0}"" class=""ui-state-default ui-corner-top ui-droppable""><a href=""#{1}"">{2}</a></li>", environment.Environment_Id, EnvironmentTab.FormatId(environment.Environment_Name), HttpUtility.HtmlEncode(environment.Environment_Name));
            }

            writer.WriteLine(@"</ul>");
            this.RenderChildren(writer);
            writer.WriteLine(@"</div>");
        }
    }
}
