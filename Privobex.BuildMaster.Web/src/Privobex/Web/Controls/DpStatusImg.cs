/*
 * Renders a dp-statusimg component, registering its client resource and passing status and size as
 * params.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    public sealed class DpStatusImg : DpComponent
    {
        public DpStatusImg() : base("dp-statusimg") { }

        public StatusType Status { get; set; }

        /// <summary>
        /// Set to 14 by default
        /// </summary>
        public System.Web.UI.WebControls.Unit Size { get; set; } = 14;

        protected override void AddRequiredClientResources(IClientResourceHost host)
        {
            host.IncludeClientResource(PrivobexLibCR2.dp_statusimg);
        }

        protected override Dictionary<string, string> GetParameters()
        {
            // Status is sent as the enum's integer, and Size as a quoted Unit string. The default
            // of 14 is a pixel Unit, which gives Size: "14px".
            return new Dictionary<string, string>() {
                { "Status", ((int) this.Status).ToString() },
                { "Size", HttpUtility.JavaScriptStringEncode(this.Size.ToString(), true) },
            };
        }
    }
}
