// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;
using System.Threading;
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>
    /// One HTML element as a System.Web control. Content given to the constructor or to <see cref="Children"/>:
    /// strings are written HTML-encoded, controls are added as children, simple controls are hosted,
    /// <see cref="ElementAttribute"/>s are set on the element and sequences are flattened.
    /// It renders inside a page (<see cref="Render"/>) or on its own (<see cref="WriteHtml"/>).
    /// </summary>
    public class Element : Control, ISimpleControl, IMandatoryClientIdPolicyContainer, ISimpleControlContainer, ISimpleClientResourceConsumer, IAttributeAccessor, System.Collections.IEnumerable
    {
        private static int autoIdCounter;
        private bool initialized;

        public Element(string tagName, params object[] content)
        {
            this.TagName = string.IsNullOrEmpty(tagName) ? null : tagName;
            this.Children = new ElementChildren(this);
            ControlDefaulter.InitializeControl(this);
            this.AddContent(content);
        }

        /// <summary>The element's tag; null for a virtual element, which writes only its content.</summary>
        public string TagName { get; }
        public ElementAttributeCollection Attributes { get; } = new ElementAttributeCollection();
        public List<string> Classes { get; } = new List<string>();
        /// <summary>Adds content the way the constructor does (collection initializers: <c>Children = { ... }</c>).</summary>
        public ElementChildren Children { get; }

        /// <summary>null: an id is written when <see cref="Control.ID"/> is set; true: always (one is made); false: never.</summary>
        public bool? IsIdRequired { get; set; }

        public string Class
        {
            get => this.Classes.Count == 0 ? null : string.Join(" ", this.Classes);
            set
            {
                this.Classes.Clear();
                if (!string.IsNullOrWhiteSpace(value))
                    this.Classes.AddRange(value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        public string Style
        {
            get => this.Attributes["style"];
            set => this.Attributes["style"] = value;
        }

        public string InnerText
        {
            get => this.HasControls() ? string.Concat(this.Controls.OfType<EncodedText>().Select(t => t.Text)) : null;
            set
            {
                this.Controls.Clear();
                if (value != null)
                    this.Controls.Add(new EncodedText(value));
            }
        }

        public string InnerHtml
        {
            get
            {
                using (var sw = new StringWriter())
                {
                    using (var slim = new SlimHtmlTextWriter(sw))
                        this.WriteInnerHtml(slim);
                    return sw.ToString();
                }
            }
            set
            {
                this.Controls.Clear();
                if (value != null)
                    this.Controls.Add(new LiteralControl(value));
            }
        }

        /// <summary>
        /// An element that must have an id and was given none takes one from its place in the page's control tree
        /// ("e" and the child indexes down to it), so the request that renders it and its postback agree on it.
        /// </summary>
        public override string ID
        {
            get
            {
                var id = base.ID;
                if (string.IsNullOrEmpty(id) && ((IMandatoryClientIdPolicyContainer)this).IsIdRequired == true && this.Page != null)
                {
                    id = string.Empty;
                    for (Control c = this; c.Parent != null; c = c.Parent)
                        id = "_" + c.Parent.Controls.IndexOf(c).ToString(System.Globalization.CultureInfo.InvariantCulture) + id;
                    base.ID = id = "e" + id;
                }
                return id;
            }
            set => base.ID = value;
        }

        string IMandatoryClientIdPolicyContainer.ID
        {
            get
            {
                this.IsIdRequired = true;
                return this.GetRenderedId();
            }
            set => this.ID = value;
        }

        /// <summary>Adds content (see the class summary).</summary>
        public void Add(params object[] content) => this.AddContent(content);

        /// <summary>The child controls; lets content be given in a collection initializer.</summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.Controls.GetEnumerator();

        /// <summary>The value the current session holds under the key, or null when there is none (or no session).</summary>
        protected static T? TryGetSessionValue<T>(string key) where T : struct
            => HttpContext.Current?.Session?[key] is T value ? value : (T?)null;

        internal void AddContent(object item) => ElementContent.Add(this, this, item);

        /// <summary>Builds the element's content; called once, before the element is first rendered or joins a page.</summary>
        protected virtual void Initialize()
        {
        }

        protected virtual Task InitializeAsync()
        {
            this.Initialize();
            return Task.CompletedTask;
        }

        protected virtual IEnumerable<ClientResource> GetClientResources() => Enumerable.Empty<ClientResource>();

        IEnumerable<ClientResource> ISimpleClientResourceConsumer.GetClientResources() => this.GetClientResources();

        public IEnumerable<ISimpleControl> GetChildControls() => this.Controls.OfType<ISimpleControl>();

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            this.EnsureInitialized();
        }

        private void EnsureInitialized()
        {
            if (this.initialized)
                return;
            this.initialized = true;
            this.InitializeAsync().GetAwaiter().GetResult();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            _ = this.ID; // one that must have an id takes it here, before a posted value is looked up by it
            this.EnsureChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            this.EnsureChildControls();
            base.OnPreRender(e);
            if (this.Page is IClientResourceHost host)
                this.AddRequiredClientResources(host);
            else
            {
                foreach (var resource in this.GetClientResources() ?? Enumerable.Empty<ClientResource>())
                    this.IncludeClientResourceInPage(resource);
            }
        }

        /// <summary>
        /// Adds the scripts and styles of this element and of every control below it to the host, for an element
        /// rendered outside a page's life cycle.
        /// </summary>
        public void SetClientResources(IClientResourceHost host)
        {
            if (host == null)
                throw new ArgumentNullException(nameof(host));
            AddClientResources(this, host);
        }

        private static void AddClientResources(Control control, IClientResourceHost host)
        {
            if (control is Element element)
            {
                element.EnsureChildControls();
                element.AddRequiredClientResources(host);
            }
            else if (control is ISimpleClientResourceConsumer consumer)
            {
                foreach (var resource in consumer.GetClientResources() ?? Enumerable.Empty<ClientResource>())
                    host.IncludeClientResource(resource);
            }
            foreach (Control child in control.Controls)
                AddClientResources(child, host);
        }

        /// <summary>Adds the element's scripts and styles (by default <see cref="GetClientResources"/>) to the page's host.</summary>
        protected virtual void AddRequiredClientResources(IClientResourceHost host)
        {
            foreach (var resource in this.GetClientResources() ?? Enumerable.Empty<ClientResource>())
                host.IncludeClientResource(resource);
        }

        /// <summary>Adds a script or style to the page this element is rendered in.</summary>
        public void IncludeClientResourceInPage(ClientResource resource) => CExtensions.IncludeClientResourceInPage(this, resource);

        private string GetRenderedId()
        {
            var required = ((IMandatoryClientIdPolicyContainer)this).IsIdRequired;
            if (required == false)
                return null;
            if (required == true && string.IsNullOrEmpty(this.ID))
                this.ID = "e" + Interlocked.Increment(ref autoIdCounter).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(this.ID) ? null : this.ClientID;
        }

        /// <summary>The attributes written on the start tag: id, class, then the others in order.</summary>
        protected IEnumerable<KeyValuePair<string, string>> GetAttributesToRender()
        {
            var id = this.GetRenderedId();
            if (id != null)
                yield return new KeyValuePair<string, string>("id", id);
            var classes = this.Classes.Where(c => !string.IsNullOrWhiteSpace(c)).ToList();
            var extraClass = this.Attributes["class"];
            if (!string.IsNullOrEmpty(extraClass))
                classes.Insert(0, extraClass);
            if (classes.Count > 0)
                yield return new KeyValuePair<string, string>("class", string.Join(" ", classes.Distinct()));
            foreach (var a in this.Attributes)
            {
                if (!a.Key.Equals("class", StringComparison.OrdinalIgnoreCase) && !a.Key.Equals("id", StringComparison.OrdinalIgnoreCase))
                    yield return a;
            }
        }

        protected virtual void AddAttributesToRender(HtmlTextWriter writer)
        {
            foreach (var a in this.GetAttributesToRender())
                writer.AddAttribute(a.Key, a.Value, !a.Key.Equals("id", StringComparison.OrdinalIgnoreCase));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            this.EnsureChildControls();
            if (this.TagName == null)
            {
                this.RenderChildren(writer);
                return;
            }
            this.AddAttributesToRender(writer);
            writer.RenderBeginTag(this.TagName);
            this.RenderChildren(writer);
            writer.RenderEndTag();
        }

        protected override void RenderChildren(HtmlTextWriter writer)
        {
            using (var slim = new SlimHtmlTextWriter(writer, writer.Indent))
                this.WriteInnerHtml(slim);
        }

        /// <summary>Writes the element (start tag, attributes, content, end tag) when it is visible.</summary>
        public virtual void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;
            this.EnsureChildControls();
            if (this.TagName == null)
            {
                this.WriteInnerHtml(writer);
                return;
            }
            writer.WriteStartTag(this.TagName);
            foreach (var a in this.GetAttributesToRender())
                writer.WriteAttribute(a.Key, a.Value);
            this.WriteInnerHtml(writer);
            writer.WriteEndTag();
        }

        /// <summary>Writes the element's children.</summary>
        protected virtual void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            if (!this.HasControls())
                return;
            writer.CloseStartTag();
            foreach (Control child in this.Controls.Cast<Control>().ToList())
            {
                if (writer.HtmlWriter != null)
                {
                    child.RenderControl(writer.HtmlWriter);
                }
                else if (child is ISimpleControl simple)
                {
                    if (child.Visible)
                        simple.WriteHtml(writer);
                }
                else
                {
                    using (var html = new HtmlTextWriter(writer))
                        child.RenderControl(html);
                }
            }
        }

        string IAttributeAccessor.GetAttribute(string key) => key.Equals("class", StringComparison.OrdinalIgnoreCase) ? this.Class : this.Attributes[key];

        void IAttributeAccessor.SetAttribute(string key, string value)
        {
            if (key.Equals("class", StringComparison.OrdinalIgnoreCase))
                this.Class = value;
            else if (key.Equals("id", StringComparison.OrdinalIgnoreCase))
                this.ID = value;
            else
                this.Attributes[key] = value;
        }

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
