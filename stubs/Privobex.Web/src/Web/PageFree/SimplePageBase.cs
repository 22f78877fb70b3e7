// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;

namespace Privobex.Web.PageFree
{
    /// <summary>
    /// A page built in code: its arguments are bound from the query string, <see cref="InitializeAsync"/> fills
    /// <see cref="HeadContent"/> and <see cref="MainContent"/>, then the page runs System.Web's page life cycle (view
    /// state, posted values, postback events such as a button's click) and is written as a whole HTML document, as
    /// the element a partial-render request names, or as the script that closes a modal page.
    /// </summary>
    public abstract class SimplePageBase : IHttpAsyncHandler, IClientResourceHost, IPrivobexPage
    {
        private readonly ClientResourceManager resources = new ClientResourceManager();
        private bool completed;

        protected SimplePageBase()
        {
            this.Title = this.GetType().GetCustomAttribute<PageTitleAttribute>(true)?.Title;
        }

        public HttpContext Context { get; private set; }

        /// <summary>False once a posted value failed its validation (then no post action runs).</summary>
        public bool IsValid { get; private set; } = true;
        public string Title { get; set; }
        public SimpleVirtualCompositeControl HeadContent { get; } = new SimpleVirtualCompositeControl();
        public SimpleVirtualCompositeControl MainContent { get; } = new SimpleVirtualCompositeControl();
        public CloseModalOptions CloseModalOptions { get; set; }
        public bool IsModal => this.GetType().GetCustomAttribute<ModalPageAttribute>(true) != null;
        public bool IsPartialRender => !string.IsNullOrEmpty(this.Context?.Request.Headers["inedojq-partialrender"]);

        bool IHttpHandler.IsReusable => false;

        public static KeyValuePair<string, object> Arg(string name, object value) => new KeyValuePair<string, object>(name, value);

        protected static string BuildHttpArgsUrl<TPage>(params KeyValuePair<string, object>[] args) => HttpArgumentProvider.BuildUrl<TPage>(args);
        protected static string BuildUrl<TPage>(params KeyValuePair<string, object>[] args) => HttpArgumentProvider.BuildUrl<TPage>(args);

        /// <summary>The layout a page is rendered in (popup windows), or null for the standard page with its bars.</summary>
        protected virtual FauxMasterPage FauxMasterPage => null;
        public virtual ISimpleControl GetNavigationBar() => null;
        public virtual ISimpleControl GetCurrentUserControl() => null;
        public virtual ISimpleControl GetNotificationBar() => null;
        protected virtual string GetProductVersionText() => this.GetType().Assembly.GetName().Version?.ToString();

        /// <summary>Builds the page's content; runs before the posted values and events of a postback.</summary>
        protected virtual Task InitializeAsync()
        {
            this.Initialize();
            return Task.CompletedTask;
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>Adds the scripts and styles the page needs.</summary>
        protected virtual void IncludePageClientResources()
        {
        }

        public void IncludeClientResource(IClientResource resource)
        {
            if (resource != null)
                this.resources.IncludeClientResource(resource);
        }

        public void IncludeClientResources(IEnumerable<IClientResource> resources)
        {
            foreach (var resource in resources ?? Enumerable.Empty<IClientResource>())
                this.IncludeClientResource(resource);
        }

        public void IncludeClientResources(params IClientResource[] resources) => this.IncludeClientResources((IEnumerable<IClientResource>)resources);

        /// <summary>The page's own style sheet, kept beside its source ("/pages/home.cs.css"), served from the page's assembly.</summary>
        public StylesheetResource GetSideBySideStyleSheetResource()
            => new StylesheetResource(this.GetType().Assembly, SideBySide.SideBySideExtensions.GetResourcePath(this.GetType()) + ".css");

        /// <summary>The page's own script, kept beside its source ("/pages/home.cs.js"), served from the page's assembly.</summary>
        public JavascriptResource GetSideBySideJavaScriptResource()
            => new JavascriptResource(this.GetType().Assembly, SideBySide.SideBySideExtensions.GetResourcePath(this.GetType()) + ".js");

        /// <summary>Closes the modal page (refreshing the page below when asked).</summary>
        public void CloseModalWindow(bool closingAction = false) => this.CloseModalOptions = new CloseModalOptions { TriggerRefresh = closingAction };

        /// <summary>Closes the modal page and sends the page below to the URL.</summary>
        public void CloseModalWindow(string redirectParentUrl) => this.CloseModalOptions = new CloseModalOptions { RedirectParentUrl = redirectParentUrl };

        /// <summary>Redirects (302) and writes nothing more.</summary>
        public void RedirectAndCompleteRequest(string url)
        {
            this.completed = true;
            this.Context.Response.Redirect(url, false);
            this.Context.ApplicationInstance?.CompleteRequest();
        }

        /// <summary>Writes what a partial-render request asks for: by default the element of MainContent with that id.</summary>
        protected virtual void PartialRender(SlimHtmlTextWriter writer, string data)
        {
            var control = string.IsNullOrEmpty(data) ? null : FindById(this.MainContent, data);
            if (control is ISimpleControl simple)
                simple.WriteHtml(writer);
            else if (control != null)
                using (var html = new HtmlTextWriter(writer))
                    control.RenderControl(html);
        }

        private static Control FindById(Control root, string id)
        {
            foreach (Control child in root.Controls)
            {
                if (string.Equals(child.ID, id, StringComparison.Ordinal) || (child.ID != null && string.Equals(child.ClientID, id, StringComparison.Ordinal))
                    || (child is IMandatoryClientIdPolicyContainer m && !(child is Element) && m.IsIdRequired == true && m.ID == id))
                    return child;
                var found = FindById(child, id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public virtual async Task ProcessRequestAsync(HttpContext context)
        {
            this.Context = context ?? throw new ArgumentNullException(nameof(context));
            HttpArgumentProvider.InitializeArguments(this, context);
            await this.InitializeAsync().ConfigureAwait(true);
            if (this.completed)
                return;
            this.IncludePageClientResources();
            ((IHttpHandler)new HostPage(this)).ProcessRequest(context);
            if (context.Error != null)
                context.ApplicationInstance?.CompleteRequest(); // rendered in place of an error: the page is the answer (System.Web then clears the error)
        }

        void IHttpHandler.ProcessRequest(HttpContext context) => Handlers.RequestContextFlow.Run(() => this.ProcessRequestAsync(context)).GetAwaiter().GetResult();

        IAsyncResult IHttpAsyncHandler.BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData)
            => Handlers.TaskAsyncResult.Begin(() => this.ProcessRequestAsync(context), cb, extraData);

        void IHttpAsyncHandler.EndProcessRequest(IAsyncResult result) => Handlers.TaskAsyncResult.End(result);

        /// <summary>The System.Web page the content lives in while the request runs.</summary>
        private sealed class HostPage : Page, IClientResourceHost
        {
            private readonly SimplePageBase owner;

            public HostPage(SimplePageBase owner)
            {
                this.owner = owner;
            }

            public void IncludeClientResource(IClientResource resource) => this.owner.IncludeClientResource(resource);

            /// <summary>A writer that does not indent: Mono's multi-line text box writes its text after a new line, where an indenting writer puts its tabs into the text.</summary>
            protected override HtmlTextWriter CreateHtmlTextWriter(TextWriter tw) => new HtmlTextWriter(tw, string.Empty);

            protected override void OnInit(EventArgs e)
            {
                this.Controls.Add(this.owner.HeadContent);
                var form = new HtmlForm { ID = "aspnetForm" };
                form.Controls.Add(this.owner.MainContent);
                this.Controls.Add(form);
                base.OnInit(e);
            }

            /// <summary>
            /// A Response.End (or Redirect) after an await in a click aborts the pool thread the continuation ran on, and
            /// its ThreadAbortException comes out here on the request's thread, which has no abort (System.Web's page
            /// would reset one it never had): the request is ended, as <see cref="Handlers.TaskAsyncResult.Wait"/> does.
            /// </summary>
            protected override void RaisePostBackEvent(IPostBackEventHandler sourceControl, string eventArgument)
            {
                try
                {
                    base.RaisePostBackEvent(sourceControl, eventArgument);
                }
                catch (System.Threading.ThreadAbortException) when ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) == 0)
                {
                    this.owner.completed = true;
                    this.Context.ApplicationInstance?.CompleteRequest();
                }
            }

            /// <summary>
            /// Simple controls (not System.Web's post handlers) take their posted values (one given no key posts under
            /// its place in the page), then listeners hear of the post; a simple control's own event, which its script
            /// posts as __EVENTTARGET (the control's id) and __EVENTARGUMENT ("name:argument"), runs last.
            /// </summary>
            protected override void OnLoad(EventArgs e)
            {
                base.OnLoad(e);
                var simple = new List<ISimpleControl>();
                Collect(this, simple);
                simple = simple.Distinct().ToList();
                foreach (var control in simple.OfType<ISimplePostControl>().Where(c => string.IsNullOrEmpty(c.Key)))
                {
                    if (control is Control placed)
                        control.Key = placed.UniqueID;
                }
                if (!this.IsPostBack)
                    return;
                var posted = simple.OfType<ISimplePostControl>().Where(c => !(c is IPostBackDataHandler) && c.IsParticipatingInPost).ToList();
                foreach (var control in posted)
                    control.SetValue(this.Request.Form[control.Key]);
                var results = new List<ValidationResults>();
                foreach (var listener in simple.OfType<ISimplePostListener>())
                    listener.ProcessPost(results, null);
                this.owner.IsValid = results.All(r => r.IsValid);
                if (this.owner.IsValid)
                {
                    foreach (var control in posted)
                        control.ProcessValidPost();
                    var target = this.Request.Form["__EVENTTARGET"];
                    var processer = simple.OfType<ISimpleEventProcesser>().FirstOrDefault(p => !string.IsNullOrEmpty(target) && p is IMandatoryClientIdPolicyContainer c && c.ID == target);
                    if (processer != null)
                    {
                        var argument = this.Request.Form["__EVENTARGUMENT"] ?? string.Empty;
                        var colon = argument.IndexOf(':');
                        processer.ProcessEventAsync(colon < 0 ? argument : argument.Substring(0, colon), colon < 0 ? null : argument.Substring(colon + 1)).GetAwaiter().GetResult();
                    }
                }
            }

            private static void Collect(Control root, List<ISimpleControl> found)
            {
                foreach (Control child in root.Controls)
                {
                    if (child is SimpleControlHost host)
                        CollectSimple(host.HostedControl, found);
                    else if (child is ISimpleControl simple)
                        found.Add(simple);
                    Collect(child, found);
                }
            }

            private static void CollectSimple(ISimpleControl control, List<ISimpleControl> found)
            {
                found.Add(control);
                if (control is ISimpleControlContainer container && !(control is Control))
                {
                    foreach (var child in container.GetChildControls() ?? Enumerable.Empty<ISimpleControl>())
                        CollectSimple(child, found);
                }
            }

            /// <summary>A simple control whose script needs its element's id and has none gets the id of its place in the tree.</summary>
            private static void AssignRequiredIds(Control root)
            {
                foreach (Control child in root.Controls)
                {
                    var target = (object)(child as SimpleControlHost)?.HostedControl ?? child;
                    if (target is IMandatoryClientIdPolicyContainer m && !(target is Element) && m.IsIdRequired == true && string.IsNullOrEmpty(m.ID))
                        m.ID = child.ClientID;
                    AssignRequiredIds(child);
                }
            }

            protected override void Render(HtmlTextWriter writer)
            {
                var owner = this.owner;
                if (owner.completed)
                    return;
                AssignRequiredIds(this);
                if (owner.CloseModalOptions != null)
                {
                    WriteCloseModal(writer, owner.CloseModalOptions);
                    return;
                }
                if (owner.IsPartialRender)
                {
                    using (var slim = new SlimHtmlTextWriter(writer, writer.Indent))
                        owner.PartialRender(slim, owner.Context.Request.Headers["inedojq-partialrender"]);
                    return;
                }
                if (owner.FauxMasterPage != null)
                {
                    owner.FauxMasterPage.Render(writer, new
                    {
                        Title = HttpUtility.HtmlEncode(owner.Title ?? string.Empty),
                        HeadContent = (Action<HtmlTextWriter>)(w => { owner.resources.Render(w); owner.HeadContent.RenderControl(w); }),
                        MainContent = (Action<HtmlTextWriter>)(w => { foreach (Control control in this.Controls) if (control is HtmlForm) control.RenderControl(w); })
                    });
                    return;
                }
                writer.WriteLine("<!DOCTYPE html>");
                writer.Write("<html><head><meta charset=\"utf-8\" /><title>");
                writer.Write(HttpUtility.HtmlEncode(owner.Title ?? string.Empty));
                writer.WriteLine("</title>");
                owner.resources.Render(writer);
                owner.HeadContent.RenderControl(writer);
                writer.Write(owner.IsModal ? "</head><body class=\"modal\">" : "</head><body>");
                using (var slim = new SlimHtmlTextWriter(writer, writer.Indent))
                {
                    owner.GetNavigationBar()?.WriteHtml(slim);
                    owner.GetCurrentUserControl()?.WriteHtml(slim);
                    owner.GetNotificationBar()?.WriteHtml(slim);
                }
                foreach (Control control in this.Controls)
                {
                    if (control is HtmlForm)
                        control.RenderControl(writer);
                }
                writer.Write("</body></html>");
            }

            private static void WriteCloseModal(HtmlTextWriter writer, CloseModalOptions options)
            {
                var redirect = string.IsNullOrEmpty(options.RedirectParentUrl) ? "null" : HttpUtility.JavaScriptStringEncode(options.RedirectParentUrl, true);
                writer.Write("<!DOCTYPE html><html><head><script type=\"text/javascript\">(function(){var p=window.parent||window.opener,r=" + redirect +
                    ",t=" + (options.TriggerRefresh ? "true" : "false") + ";if(p&&p!==window){if(r)p.location.href=r;else{if(t)p.location.reload();" +
                    "if(p.$&&p.$.inedojq_frameddialog_close)p.$.inedojq_frameddialog_close();}}else if(r){window.location.href=r;}else{window.close();}})();</script></head><body></body></html>");
            }
        }
    }
}
