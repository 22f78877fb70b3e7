// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>Places an <see cref="ISimpleControl"/> that is not a System.Web control into a control tree.</summary>
    public class SimpleControlHost : Control, ISimpleControl
    {
        public SimpleControlHost(ISimpleControl control)
        {
            this.HostedControl = control ?? throw new ArgumentNullException(nameof(control));
        }

        public ISimpleControl HostedControl { get; }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (this.Visible)
                this.HostedControl.WriteHtml(writer);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (this.HostedControl is ISimpleClientResourceConsumer consumer)
            {
                foreach (var resource in consumer.GetClientResources() ?? Enumerable.Empty<ClientResources.ClientResource>())
                    this.IncludeClientResourceInPage(resource);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            using (var slim = new SlimHtmlTextWriter(writer, writer.Indent))
                this.HostedControl.WriteHtml(slim);
        }
    }
}
