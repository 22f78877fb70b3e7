using System.Web.UI;
using Privobex.Web;

namespace Privobex.BuildMaster.Web.Controls
{
    // The older pages' member: a link shown but not followed.
    public partial class SecuredLink
    {
        /// <summary>A link that is not enabled is written without its URL, so it shows but cannot be followed.</summary>
        public bool Enabled { get; set; } = true;

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!this.Enabled)
                this.Attributes.Remove("href");
            base.AddAttributesToRender(writer);
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Enabled)
                this.Attributes.Remove("href");
            base.WriteHtml(writer);
        }
    }
}
