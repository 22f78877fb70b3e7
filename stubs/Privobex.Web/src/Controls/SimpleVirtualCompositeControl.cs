// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>A control made of other controls that writes only its content, with no element of its own.</summary>
    public class SimpleVirtualCompositeControl : Element
    {
        public SimpleVirtualCompositeControl(params object[] content)
            : base(null, content)
        {
        }

        /// <summary>Writes the part of the control a partial-render request asks for (by default, all of it).</summary>
        protected virtual void PartialRender(SlimHtmlTextWriter writer, string data) => this.WriteHtml(writer);

        /// <summary>Adds the control's scripts and styles to its page.</summary>
        protected virtual void IncludePageClientResources()
        {
            foreach (var resource in this.GetClientResources() ?? Enumerable.Empty<ClientResource>())
                this.IncludeClientResourceInPage(resource);
        }

        protected override void OnPreRender(EventArgs e)
        {
            this.EnsureChildControls();
            this.IncludePageClientResources();
            base.OnPreRender(e);
        }
    }
}
