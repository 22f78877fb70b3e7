using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// DP component for providing a filter hash.
    /// </summary>
    /// <remarks>
    /// <para>The filter hash must be attached to an area, in order to subscribe to changes
    /// in the generation of that our filter resource hash.  Typically, this should fire an
    /// ajax request off and retrieve a list of resources, which are also attached using
    /// the same filter parameter.</para>
    /// </remarks>
    public sealed class DpFilter : DpComponent
    {
        /// <summary>
        /// Filter Keys.
        /// </summary>
        /// <remarks>
        /// <para>The hash keys will be marshaled into one string, with each
        /// value delimited by a ',' character.</para>
        /// </remarks>
        public List<string> HashKeys { get; } = new List<string>();

        public DpFilter(object content) : base("dp-filter", content) { }
        public DpFilter(params object[] content) : base("dp-filter", content) { }

        protected override void AddRequiredClientResources(IClientResourceHost host)
        {
            host.IncludeClientResource(PrivobexLibCR2.dp_filter);
        }

        protected override Dictionary<string, string> GetParameters()
        {
            // Keys are joined as they stand, with no quoting, so each one must already be a valid
            // client-side literal.
            return new Dictionary<string, string>() { { "HashKeys", "[" + string.Join(",", this.HashKeys) + "]" } };
        }
    }
}
