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

        /// <summary>System.Web controls inside a hosted container join the page's tree (through their topmost parent), so they post back.</summary>
        protected override void OnInit(EventArgs e)
        {
            if (this.HostedControl is ISimpleControlContainer container && !(container is Control))
            {
                foreach (var root in (container.GetChildControls() ?? Enumerable.Empty<ISimpleControl>()).OfType<Control>().Select(TopmostParent).Where(c => !(c is Page)).Distinct().ToList())
                    this.Controls.Add(root);
            }
            base.OnInit(e);
        }

        private static Control TopmostParent(Control control) => control.Parent == null ? control : TopmostParent(control.Parent);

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
