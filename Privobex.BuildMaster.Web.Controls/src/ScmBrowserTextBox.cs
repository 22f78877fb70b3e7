/*
 * A validating text box that, after normal rendering, writes a script calling
 * ScmBrowserTextBox.Initialize with optional providerId and bindToElementId and its own ClientID
 * as elementId. GetClientResources appends the ScmBrowserTextBox client resource to the base list.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class ScmBrowserTextBox : Privobex.Web.Controls.ValidatingTextBox, IMandatoryClientIdPolicyContainer
    {
        public int? SourceControlProviderId { get; set; }
        /// <summary>
        /// Unlike FileBrowserTextBox this has no default, so bindToElementId is written only when
        /// it is set.
        /// </summary>
        public string BindToControlId { get; set; }
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        public override IEnumerable<Privobex.Web.ClientResources.ClientResource> GetClientResources()
        {
            return base.GetClientResources().Concat(new[] { ControlResources.ScmBrowserTextBox });
        }

        protected override void PostRender(SlimHtmlTextWriter writer)
        {
            base.PostRender(writer);

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("ScmBrowserTextBox.Initialize({");

            if (this.SourceControlProviderId != null)
            {
                // Each optional key ends in a comma because elementId always closes the object; a
                // null provider id omits the key entirely.
                writer.Write(string.Format("providerId: '{0}',", this.SourceControlProviderId));
            }
            if (!string.IsNullOrEmpty(this.BindToControlId))
            {
                writer.Write(string.Format("bindToElementId: '{0}',", this.BindToControlId));
            }

            writer.Write(string.Format("elementId: '{0}'", ClientID));
            writer.Write("});");
            writer.Write("</script>");
        }
    }
}
