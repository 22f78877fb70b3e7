/*
 * A validating text box that, after its normal rendering, writes an inline script calling
 * FileBrowserTextBox.Initialize with an options object built from its properties.
 * GetClientResources appends the matching client resource to the base list. The explicit
 * IsIdRequired returning true marks the control as needing a client id, which the script passes as
 * elementId.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class FileBrowserTextBox : Privobex.Web.Controls.ValidatingTextBox, IMandatoryClientIdPolicyContainer
    {
        public int? ServerId { get; set; }
        public bool IncludeFiles { get; set; }
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        public override IEnumerable<Privobex.Web.ClientResources.ClientResource> GetClientResources()
        {
            return base.GetClientResources().Concat(new[] { ControlResources.FileBrowserTextBox });
        }

        protected override void PostRender(SlimHtmlTextWriter writer)
        {
            base.PostRender(writer);

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("FileBrowserTextBox.Initialize({");

            if (this.ServerId != null)
            {
                writer.Write(string.Format("serverId: '{0}',", this.ServerId));
            }
            if (!string.IsNullOrEmpty(this.BindToControlId))
            {
                writer.Write(string.Format("bindToElementId: '{0}',", this.BindToControlId));
            }
            if (this.IncludeFiles)
            {
                writer.Write("includeFiles: true,");
            }

            // elementId is written last with no trailing comma, so every optional key above must
            // end in a comma to keep the object literal valid.
            writer.Write(string.Format("elementId: '{0}'", ClientID));
            writer.Write("});");
            writer.Write("</script>");
        }

        /// <summary>
        /// Defaults to bm-action-server-id; setting it to null or empty omits bindToElementId from
        /// the script.
        /// </summary>
        public string BindToControlId { get; set; } = "bm-action-server-id";
    }
}
