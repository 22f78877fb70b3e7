/*
 * Builds a tab strip from SimpleTab objects: a row of underlined heading links, followed by each
 * tab's hidden content div. The client-side SimpleTabs.Init script is written right after the
 * markup in both rendering paths and receives a selector for this div. Headings and contents are
 * paired by a shared zero-based data-id, and each heading links to its content by ID. SimpleTab
 * prepares the content div in its constructor, and SimpleTabs fills in its HeadingTab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using Privobex.ExecutionEngine;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.SideBySide;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Layout
{
    internal sealed class SimpleTabs : Div
    {
        public SimpleTabs(params SimpleTab[] tabs)
        {
            if (tabs == null)
                throw new ArgumentNullException(nameof(tabs));

            this.IsIdRequired = true;

            var hostTabs = new UnderlinedTabs();
            this.Controls.Add(hostTabs);

            for (int i = 0; i < tabs.Length; i++)
            {
                var tab = tabs[i];

                // For the second tab, i is 1, so both the heading and the content carry data-id
                // "1", and the heading's href is "#" followed by that content's ID.
                var hTab = new Tab(tab.Heading, "#" + tab.ID, false)
                {
                    IsIdRequired = true,
                    Attributes =
                    {
                        { "data-id", i.ToString() }
                    }
                };

                tab.HeadingTab = hTab;

                // Only the first heading starts marked current, while SimpleTab has already hidden
                // every content div.
                if (i == 0)
                    hTab.Classes.Add("current-tab");

                hostTabs.Controls.Add(hTab);

                tab.Contents.Attributes["data-id"] = i.ToString();
                this.Controls.Add(tab.Contents);
            }
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            return new ClientResource[]
            {
                PrivobexLibCR.jquery,
                this.GetSideBySideJavaScriptResource()
            };
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            base.WriteHtml(writer);
            this.WriteJavaScript(writer);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            this.WriteJavaScript(writer);
        }

        private void WriteJavaScript(TextWriter writer)
        {
            writer.Write("<script type=\"text/javascript\">$(function(){SimpleTabs.Init(");
            PrivobexLib.Util.JavaScript.WriteJson(writer, new { selector = "#" + this.ClientID });
            writer.Write(");});</script>");
        }
    }

    internal sealed class SimpleTab
    {
        private static readonly LazyRegex IdRegex = new LazyRegex("[^a-z0-9]", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        public SimpleTab(string heading, Div contents)
        {
            contents.IsIdRequired = true;

            // The ID is derived from the heading text alone, so two tabs with the same heading get
            // the same ID.
            this.ID = WUtil.GetHtmlId(heading);
            contents.ID = this.ID;

            contents.Classes.Add("simple-tab");
            // Appended to any existing style rather than replacing it.
            contents.Style += "display:none;";

            this.Heading = heading;
            this.Contents = contents;
        }

        public string Heading { get; }
        public Div Contents { get; }
        public string ID { get; }
        public Tab HeadingTab { get; set; }
    }
}
