/*
 * Select list bound to one query string argument: it always posts back on change, and after a
 * valid post it raises QueryStringArgumentChanged only when the chosen value differs from the
 * value it was created with. Rendering groups options into optgroups and appends a script that
 * turns the select into a select2 control and submits on change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Renders a select control that interacts with the URL query string.
    /// </summary>
    internal class QueryStringArgumentSelectList : SelectList, ISimplePostControl
    {
        private string queryStringValue;

        /// <summary>
        /// Marked as an error, so any code still subscribing fails to compile.
        /// </summary>
        [Obsolete("Use QueryStringArgumentChanged event instead.", true)]
        public event EventHandler SelectedValueChanged;

        public event EventHandler<QueryStringArgumentChangedEventArgs> QueryStringArgumentChanged;

        public QueryStringArgumentSelectList(IEnumerable<SelectListItem> items, string queryStringValue)
            : base(items)
        {
            this.IsIdRequired = true;
            this.queryStringValue = queryStringValue;
        }

        public override bool AutoPostBack
        {
            get { return true; }
        }

        void ISimplePostControl.ProcessValidPost()
        {
            // Null and empty count as equal, so clearing an already absent argument raises
            // nothing; the event gets the new value, then the old one.
            if ((this.SelectedValue ?? "") != (this.queryStringValue ?? ""))
            {
                if (this.QueryStringArgumentChanged != null)
                    this.QueryStringArgumentChanged(this, new QueryStringArgumentChangedEventArgs(this.SelectedValue, this.queryStringValue));
            }
        }

        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            // GroupBy keeps the order in which groups first appear and merges non-adjacent items:
            // null A, Global B, null C render as A, C, then an optgroup holding B.
            foreach (var group in this.Items.GroupBy(i => i.OptionGroup))
            {
                if (!string.IsNullOrWhiteSpace(group.Key))
                {
                    writer.WriteStartTag("optgroup");
                    writer.WriteAttribute("label", group.Key);
                }

                foreach (var item in group)
                    RenderItem(item, writer, this.SelectedValue);

                if (!string.IsNullOrWhiteSpace(group.Key))
                {
                    writer.WriteEndTag();
                }
            }

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$('#" + this.ClientID + "').select2()");

            if (this.AutoPostBack)
            {
                string script = "AhValidation.Submit(this,null);";
                // Encoding with quotes turns the script into a JavaScript string literal that eval
                // runs in the change handler.
                script = HttpUtility.JavaScriptStringEncode(script, true);

                writer.Write(".on('change', function(){eval(" + script + ")})");
            }

            writer.Write(";");
            writer.Write("</script>");
        }

        private static void RenderItem(SelectListItem item, SlimHtmlTextWriter writer, string selectedValue)
        {
            writer.WriteStartTag("option");
            writer.WriteAttribute("value", item.Value);

            // An item's own Selected flag only counts when no value is selected.
            if (selectedValue == item.Value || (selectedValue == null && item.Selected))
                writer.WriteAttribute("selected", "selected");

            foreach (var key in item.Attributes.AllKeys)
                writer.WriteAttribute(key, item.Attributes[key]);

            writer.WriteEncodedText(item.Text);
            writer.WriteEndTag();
        }
    }
}
