/*
 * Keeps a set of child filter controls and round-trips their selections through the page's
 * "filter" query-string parameter. When a child changes, PerformFiltering collects each selectable
 * child's SelectedItem, serializes them as "||id|text|value" segments and redirects to the same
 * URL with that parameter added or replaced. On the next request, each selectable child added to
 * the filter looks up its own ID in the parsed parameter and takes the saved selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SlimFilter : Div, INamingContainer
    {
        public SlimFilter()
        {
            this.Class = "slim-filter";
        }

        /// <summary>
        /// Response.Redirect with only a URL ends the current response, so nothing after this call
        /// runs; the redirected GET rebuilds the controls from the query string.
        /// </summary>
        public void PerformFiltering()
        {
            this.Page.Response.Redirect(
                AddOrReplaceQueryStringParameter(
                    this.Page.Request.RawUrl,
                    "filter",
                    SerializeSelectedItems(this.GetSelectedItems())
                )
            );
        }

        protected override void AddedControl(Control control, int index)
        {
            base.AddedControl(control, index);

            var selectable = control as ISlimFilterSelectable;
            if (selectable == null)
                return;

            // Matching is by ID, so a child needs the same ID on every request, and
            // SingleOrDefault allows at most one saved entry per ID.
            var savedItem = DeserializeSelectedItems(System.Web.HttpContext.Current.Request.QueryString["filter"]).SingleOrDefault(i => i.ID == selectable.SelectedItem.ID);
            if (savedItem != null)
                selectable.SelectedItem = savedItem;
        }

        private static string SerializeSelectedItems(IEnumerable<SlimFilterSelectedItem> selectedItems)
        {
            var sb = new StringBuilder();
            foreach (var c in selectedItems)
            {
                // Example: a count drop-down "ddlCount" showing "last 25" with value "25" appends
                // "||ddlCount|last+25|25"; items with an empty ID or value are left out.
                if (!string.IsNullOrEmpty(c.ID) && !string.IsNullOrEmpty(c.Value))
                    sb.AppendFormat("||{0}|{1}|{2}", HttpUtility.UrlEncode(c.ID), HttpUtility.UrlEncode(c.Text), HttpUtility.UrlDecode(c.Value));
            }
            return sb.ToString();
        }
        private static IEnumerable<SlimFilterSelectedItem> DeserializeSelectedItems(string filterQuery)
        {
            if (filterQuery == null)
                yield break;

            foreach (var filter in filterQuery.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The limit of three keeps any '|' inside the value part; ID and text are
                // URL-decoded but the value is kept as is, and null input yields no items.
                var parsed = filter.Split(new[] { '|' }, 3);
                yield return new SlimFilterSelectedItem(HttpUtility.UrlDecode(parsed[0]), HttpUtility.UrlDecode(parsed[1]), parsed[2]);
            }
        }

        private IEnumerable<SlimFilterSelectedItem> GetSelectedItems()
        {
            foreach (Control control in this.Controls)
            {
                var selectable = control as ISlimFilterSelectable;
                if (selectable != null)
                    yield return selectable.SelectedItem;
            }
        }
        private static string AddOrReplaceQueryStringParameter(string currentUrl, string key, string value)
        {
            var keyEscaped = HttpContext.Current.Server.UrlEncode(key);
            var valueEscaped = HttpContext.Current.Server.UrlEncode(value);

            // Example: "/builds" becomes "/builds?filter=...", "/builds?app=3" gets "&filter=..."
            // appended, and an existing "filter=" pair has its value replaced up to the next '&'.
            if (!currentUrl.Contains("?"))
                return currentUrl + "?" + keyEscaped + "=" + valueEscaped;

            if (currentUrl.Contains(keyEscaped + "="))
                return System.Text.RegularExpressions.Regex.Replace(currentUrl, keyEscaped + "=[^&]*", keyEscaped + "=" + valueEscaped);

            return currentUrl + "&" + keyEscaped + "=" + valueEscaped;
        }
    }
}
