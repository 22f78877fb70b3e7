// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// A control made of other controls that writes only its content, with no element of its own. Its content is
    /// built once by <see cref="Initialize"/> (or <see cref="CreateChildControls"/>) before it is written.
    /// </summary>
    public class SimpleVirtualCompositeControl : Control, ISimpleControl, ISimpleControlContainer, ISimpleClientResourceConsumer
    {
        private bool initialized;

        public SimpleVirtualCompositeControl(params object[] content)
        {
            ControlDefaulter.InitializeControl(this);
            this.Add(content);
        }

        /// <summary>Adds content: strings encoded, controls as children, simple controls hosted, sequences flattened.</summary>
        public void Add(params object[] content) => ElementContent.Add(this, null, content);

        protected override ControlCollection CreateControlCollection() => new SimpleControlCollection(this);

        protected virtual void Initialize()
        {
        }

        protected virtual Task InitializeAsync()
        {
            this.Initialize();
            return Task.CompletedTask;
        }

        protected virtual Task CreateChildControlsAsync() => null;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (this.initialized)
                return;
            this.initialized = true;
            this.InitializeAsync().GetAwaiter().GetResult();
            this.CreateChildControlsAsync()?.GetAwaiter().GetResult();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.EnsureChildControls();
        }

        public virtual IEnumerable<ClientResource> GetClientResources() => Enumerable.Empty<ClientResource>();

        public IEnumerable<ISimpleControl> GetChildControls() => this.Controls.OfType<ISimpleControl>();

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

        public virtual void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;
            this.EnsureChildControls();
            foreach (Control child in this.Controls.Cast<Control>().ToList())
            {
                if (writer.HtmlWriter != null)
                {
                    writer.CloseStartTag();
                    child.RenderControl(writer.HtmlWriter);
                }
                else if (child is ISimpleControl simple)
                {
                    if (child.Visible)
                        simple.WriteHtml(writer);
                }
                else
                {
                    writer.CloseStartTag();
                    child.RenderControl(new HtmlTextWriter(writer));
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            using (var slim = new SlimHtmlTextWriter(writer, writer.Indent))
                this.WriteHtml(slim);
        }

        /// <summary>The control's HTML, as <see cref="WriteHtml"/> writes it.</summary>
        public override string ToString()
        {
            using (var sw = new StringWriter())
            {
                using (var slim = new SlimHtmlTextWriter(sw))
                    this.WriteHtml(slim);
                return sw.ToString();
            }
        }
    }
}
