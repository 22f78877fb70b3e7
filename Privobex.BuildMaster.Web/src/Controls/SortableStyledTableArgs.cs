/*
 * Wraps the HTTP request of a sortable-table callback and exposes its id, swappedId, idx and
 * applicationId values. Each property reads the request again on every access, and Index throws
 * when idx is absent or is not an integer.
 */
using System;

namespace Privobex.BuildMaster.Web.Controls
{
    internal sealed class SortableStyledTableArgs
    {
        private System.Web.HttpContext context;
        public static SortableStyledTableArgs Parse(System.Web.HttpContext context)
        {
            return new SortableStyledTableArgs(context);
        }

        private SortableStyledTableArgs(System.Web.HttpContext context)
        {
            this.context = context;
        }

        public System.Web.HttpContext Context => this.context;
        public string Id => this.Context.Request["id"];
        public string SwappedId => this.Context.Request["swappedId"];
        public int Index => Int32.Parse(this.Context.Request["idx"]);
        public int? ApplicationId => AH.ParseInt(this.Context.Request["applicationId"]);
    }
}
