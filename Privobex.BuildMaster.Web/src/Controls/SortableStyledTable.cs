/*
 * Renders a styled table whose body rows can be reordered in the browser through the
 * inedobm_sortableex jQuery plugin, which is pointed at a server handler given as
 * MakeSortableDelegate. Rows added through AddRow keep an identifier, and these identifiers are
 * sent to the plugin in row order. WriteHtml and Render both refuse to output anything until
 * MakeSortableDelegate is set, then draw the base table and append one document-ready script built
 * by RenderCommon. ExcludeLastRow keeps the final row out of the identifier list and out of the
 * plugin's items selector.
 */
using System.Web;
using Privobex.BuildMaster.Web.Security;
using static Privobex.PrivobexLib.Util;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.Controls
{
    internal partial class SortableStyledTable : Privobex.Web.Controls.StyledTable
    {
        /// <summary>
        /// This is keyed by row instance, so rows added straight to the inherited Rows collection
        /// have no entry and appear as null in the identifier list.
        /// </summary>
        private Dictionary<StyledTableRow, string> rowIdentifiers = new Dictionary<StyledTableRow, string>();

        public SortableStyledTable()
        {
            // The plugin script finds the table by '#' plus ClientID, so the table must carry an
            // id.
            base.IsIdRequired = true;
        }

        public void AddRow(string rowId, params object[] cells)
        {
            var row = new StyledTableRow(cells);
            this.Rows.Add(row);

            this.rowIdentifiers.Add(row, rowId);
        }
        /// <summary>
        /// Runs the configuration delegate on this table and returns the table, so setup can happen
        /// inside a single expression.
        /// </summary>
        public SortableStyledTable Set(Action<SortableStyledTable> del)
        {
            del(this);
            return this;
        }

        public Action<HttpContext> MakeSortableDelegate { get; set; }
        public string AjaxData { get; set; }
        public bool ExcludeLastRow { get; set; }
        public string HandleSelector { get; set; }

        private StyledTableRow LastRow => this.Rows.LastOrDefault();

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (this.MakeSortableDelegate == null)
                throw new InvalidOperationException("MakeSortableDelegate must be set.");

            base.WriteHtml(writer);
            RenderCommon(new HtmlTextWriter(writer));
        }

        protected override IEnumerable<Privobex.Web.ClientResources.ClientResource> GetClientResources()
        {
            return new[] {
                ControlResources.inedobm_sortableex
            };
        }
        protected override void Render(HtmlTextWriter writer)
        {
            if (this.MakeSortableDelegate == null)
                throw new InvalidOperationException("MakeSortableDelegate must be set.");

            base.Render(writer);
            RenderCommon(writer);
        }
        private void RenderCommon(HtmlTextWriter writer)
        {
            new RenderJQueryDocReadyDelegator(
                w =>
                {
                    var initArgs = string.Empty;

                    if (this.rowIdentifiers.Count > 0)
                    {
                        initArgs += "identifiers: [";

                        var rows = new List<StyledTableRow>();
                        foreach (StyledTableRow r in this.Rows)
                        {
                            if (r is StyledTableHeaderRow)
                                continue;

                            // Header rows are skipped above, and here the table's final row is
                            // also dropped when ExcludeLastRow is set.
                            if (!this.ExcludeLastRow || r != this.LastRow)
                                rows.Add(r);
                        }

                        foreach (var row in rows)
                        {
                            if (this.rowIdentifiers.ContainsKey(row))
                                initArgs += "'" + JavaScript.JsonEncode(this.rowIdentifiers[row]) + "'";
                            else
                                initArgs += "null";

                            if (row != this.LastRow)
                                initArgs += ",";
                        }

                        initArgs += "]";
                    }

                    if (!string.IsNullOrEmpty(this.AjaxData))
                    {
                        initArgs = Privobex.BuildMaster.Util.ConcatNE(initArgs, ",");
                        initArgs += "ajaxData: {" + this.AjaxData + "}";
                    }

                    initArgs = Privobex.BuildMaster.Util.ConcatNE(initArgs, ",");
                    // tr:has(td) limits sorting to body rows that contain data cells, and
                    // :not(:last-child) also pins the last row when ExcludeLastRow is set.
                    initArgs += "items: 'tbody tr:has(td)" + (this.ExcludeLastRow ? ":not(:last-child)" : "") + "'";


                    if (this.HandleSelector != null)
                    {
                        initArgs = Privobex.BuildMaster.Util.ConcatNE(initArgs, ",");
                        initArgs += string.Format("handle: '{0}'", this.HandleSelector);
                    }

                    // Tripled braces emit one literal brace on each side of the option text. The
                    // handler URL is resolved, has the current query string appended, and is
                    // encoded for use inside a JavaScript string.
                    w.Write(
                        "$('#{0}').inedobm_sortableex('{1}',{{{2}}});",
                        ClientID,
                        HttpUtility.JavaScriptStringEncode(this.ResolveUrl(this.MakeSortableDelegate.GetProcessRequestDelegateUrl()) + this.Context.Request.Url.Query),
                        initArgs
                    );
                }
            ).RenderControl(writer);
        }
    }
}
