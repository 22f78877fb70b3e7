/*
 * Renders a placeholder span plus a jQuery script that later fetches the control's real content,
 * while a background thread renders the children into a cached DelayRenderedWriter. When DelayLoad
 * is set, OnLoad detaches the Load and PreRender handlers of this control and all its descendants,
 * so they do not run on the page's own thread. Render emits the placeholder, caches the writer
 * under CacheKey, and starts a thread that replays those handlers under a copied HttpContext and
 * then renders the children. OutputCached and OutputCachedIFrame are the handlers the script,
 * iframe or link call, and they serve the cached text once IsRendering turns false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.UI;

using Privobex;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class AsynchBlock : Control
    {
        /// <summary>
        /// This sets how long the rendered text stays in the cache, with an absolute expiry counted
        /// from render time.
        /// </summary>
        public TimeSpan CacheLength { get; set; }
        /// <summary>
        /// When true, the fetch URLs carry the key as r and serving the content removes the entry
        /// from the cache. Otherwise the key goes as k and the entry stays until it expires.
        /// </summary>
        public bool RemoveOnRead { get; set; }
        /// <summary>
        /// A new GUID per instance, so each rendered block uses its own cache entry.
        /// </summary>
        public string CacheKey { get; private set; }
        public NoScriptBehaviors NoScriptBehavior { get; set; }
        /// <summary>
        /// Only when this is true are the Load and PreRender handlers moved off the page thread.
        /// The background thread renders the children either way.
        /// </summary>
        public bool DelayLoad { get; set; }

        public AsynchBlock()
        {
            CacheLength = TimeSpan.FromMinutes(1);
            CacheKey = Guid.NewGuid().ToString();
            RemoveOnRead = true;
            NoScriptBehavior = NoScriptBehaviors.None;
            DelayLoad = true;

            this.Init +=
                (s, e) =>
                {
                    // An ID is required because Render writes ClientID into both the span and the
                    // script selector.
                    this.EnsureID();
                };
        }

        /// <summary>
        /// Detached handlers are paired with their control so the background thread can invoke each
        /// with the right sender, in tree order.
        /// </summary>
        private List<KeyValuePair<Control, EventHandler>> loadHandlers = new List<KeyValuePair<Control, EventHandler>>();
        private List<KeyValuePair<Control, EventHandler>> preRenderHandlers = new List<KeyValuePair<Control, EventHandler>>();
        protected override void OnLoad(EventArgs e)
        {
            if (this.DelayLoad)
            {
                var controls = this.getDescendantControls(this);
                // The block itself goes first, so its own handlers replay before any descendant's;
                // descendants follow depth-first, parent before children.
                controls.Insert(0, this);

                foreach (var control in controls)
                {
                    var loadHandler = this.getEventHandler(control, "Load");
                    var preRenderHandler = this.getEventHandler(control, "PreRender");

                    if (loadHandler != null)
                    {
                        this.loadHandlers.Add(new KeyValuePair<Control, EventHandler>(control, loadHandler));
                        // This runs before base.OnLoad raises Load, and parents load before their
                        // children, so the removed handlers have not fired yet and now run only on
                        // the background thread.
                        control.Load -= loadHandler;
                    }

                    if (preRenderHandler != null)
                    {
                        this.preRenderHandlers.Add(new KeyValuePair<Control, EventHandler>(control, preRenderHandler));
                        control.PreRender -= preRenderHandler;
                    }
                }
            }

            base.OnLoad(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (this.Context == null)
                throw new InvalidOperationException("Context is null.");

            // An invisible block writes nothing, caches nothing and starts no thread.
            if (!this.Visible)
                return;

            // This empty span is the element the script below fills in.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag(); // span

            writer.RenderBeginTag(HtmlTextWriterTag.Noscript);
            switch (this.NoScriptBehavior)
            {
                case NoScriptBehaviors.None:
                    writer.RenderBeginTag(HtmlTextWriterTag.Em);
                    writer.Write("This content requires JavaScript to display.");
                    writer.RenderEndTag(); // em
                    break;

                // The URL passes the cache key under r or k, and the page's raw URL as a. The
                // order matters because OutputCachedIFrame reads the first key as the cache key
                // and uses a as the form action.
                case NoScriptBehaviors.IFrame:
                    writer.AddAttribute(HtmlTextWriterAttribute.Style, "width:100%;height:500px;border-style:none");
                    writer.AddAttribute(
                        HtmlTextWriterAttribute.Src,
                        string.Format(
                            "{0}?{1}={2}&a={3}",
                            this.ResolveUrl(DynamicHttpHandling.GetProcessRequestDelegateUrl(BuildMaster.Web.Controls.AsynchBlock.OutputCachedIFrame)),
                            this.RemoveOnRead ? "r" : "k",
                            HttpUtility.UrlEncode(this.CacheKey),
                            HttpUtility.UrlEncode(HttpContext.Current.Request.RawUrl)
                        )
                    );
                    writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
                    writer.RenderEndTag(); // iframe
                    break;

                // This uses the same URL as the iframe case, opened in a new window.
                case NoScriptBehaviors.Link:
                    writer.AddAttribute(
                        HtmlTextWriterAttribute.Href,
                        string.Format(
                            "{0}?{1}={2}&a={3}",
                            this.ResolveUrl(DynamicHttpHandling.GetProcessRequestDelegateUrl(BuildMaster.Web.Controls.AsynchBlock.OutputCachedIFrame)),
                            this.RemoveOnRead ? "r" : "k",
                            HttpUtility.UrlEncode(this.CacheKey),
                            HttpUtility.UrlEncode(HttpContext.Current.Request.RawUrl)
                        )
                    );
                    writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.Write("view content");
                    writer.RenderEndTag(); // a
                    break;

                default:
                    throw new InvalidOperationException("NoScriptBehavior");
            }
            
            writer.RenderEndTag(); // noscript

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            // When the DOM is ready, the script shows a pending image in the span, then replaces
            // it with the response from OutputCached.
            writer.Write("$(function(){");
            writer.Write("$('#{0}')", this.ClientID);
            writer.Write(
                ".html('<img src=\"{0}\" /> Loading...')",
                this.ResolveUrl("~" + "/Resources/Images/Icons/status-pending.svg") // 001's StatusImage (built on this assembly, obsolete there) gave this URL
            );
            writer.Write(
                ".load('{0}?{1}={2}')",
                this.ResolveUrl(DynamicHttpHandling.GetProcessRequestDelegateUrl(BuildMaster.Web.Controls.AsynchBlock.OutputCached)),
                this.RemoveOnRead ? "r" : "k",
                HttpUtility.UrlEncode(this.CacheKey)
            );
            writer.Write(";});");
            writer.RenderEndTag(); // script

            // The writer starts with IsRendering true. Both handlers read its StringWriter only
            // after the thread clears that flag.
            var delayedWriter = new DelayRenderedWriter(new System.IO.StringWriter());

            // The entry is cached before the thread starts, so an early client request finds it.
            // Content not fetched within CacheLength expires, and both handlers then report it
            // unavailable.
            this.Context.Cache.Add(this.CacheKey, delayedWriter, null, DateTime.Now.Add(this.CacheLength), System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);

            // The new context's response goes into delayedWriter and is built from the current
            // path without its leading slash plus the current query string. Items are copied so
            // per-request state set earlier is visible to the replayed handlers.
            var newContext = new HttpContext(new SimpleWorkerRequest(this.Context.Request.Path.TrimStart('/'), this.Context.Request.QueryString.ToString(), delayedWriter));
            foreach (string key in this.Context.Items.Keys)
            {
                newContext.Items[key] = this.Context.Items[key];
            }

            var newThread =
                new System.Threading.Thread(new System.Threading.ThreadStart(delegate
                {
                    try
                    {
                        try
                        {
                            // Locking on the Page makes blocks on the same page install their
                            // contexts one at a time.
                            lock (this.Page)
                            {
                                if (!newContext.Items.Contains(typeof(AsynchBlock).FullName + ".ResetContext"))
                                {
                                    // The thread checks HttpContext.Current up to 1000 times and
                                    // throws if it is still set. The catch below then writes that
                                    // message into the content.
                                    for (int i = 0; i < 1000; i++)
                                    {
                                        if (HttpContext.Current == null)
                                            break;
                                    }

                                    if (HttpContext.Current != null)
                                        throw new Exception("HttpContext.Current not cleared.");

                                    HttpContext.Current = newContext;
                                    newContext.Items[typeof(AsynchBlock).FullName + ".ResetContext"] = true;
                                }
                            }

                            // Order follows the normal lifecycle: all Load handlers, then all
                            // PreRender handlers, then rendering.
                            foreach (var loadHandlerInfo in this.loadHandlers)
                            {
                                loadHandlerInfo.Value(loadHandlerInfo.Key, EventArgs.Empty);
                            }

                            foreach (var preRenderHandlerInfo in this.preRenderHandlers)
                            {
                                preRenderHandlerInfo.Value(preRenderHandlerInfo.Key, EventArgs.Empty);
                            }

                            this.baseRender(delayedWriter);
                        }
                        catch (Exception ex)
                        {
                            // Any failure becomes part of the content, so the client still
                            // receives text.
                            delayedWriter.Write("An error occured while processing: {0}", ex.Message);
                        }
                    }
                    finally
                    {
                        // The flag is cleared in finally under the writer's lock, so the handlers'
                        // waits end even after an error.
                        lock (delayedWriter)
                            delayedWriter.IsRendering = false;

                        HttpContext.Current = null;
                    }
                }));

            newThread.Start();
        }

        private void baseRender(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        /// <summary>
        /// This builds a depth-first pre-order list in which each child is followed by all its
        /// descendants. For example, children A (containing A1) and B give A, A1, B.
        /// </summary>
        private List<Control> getDescendantControls(Control fromControl)
        {
            if (fromControl == null)
                throw new ArgumentNullException("fromControl");

            var controls = new List<Control>();
            for (int i = 0; i < fromControl.Controls.Count; i++)
            {
                controls.Add(fromControl.Controls[i]);
                controls.AddRange(this.getDescendantControls(fromControl.Controls[i]));
            }

            return controls;
        }

        /// <summary>
        /// Reads the handler delegate stored for Load or PreRender through non-public framework
        /// fields via reflection: Control's _occasionalFields, its Events list, and the static key
        /// field named Event plus the event name. It returns null when there are no occasional
        /// fields, no event list, or no handler under that key.
        /// </summary>
        private EventHandler getEventHandler(Control fromControl, string eventName)
        {
            if (fromControl == null)
                throw new ArgumentNullException("fromControl");
            if (!eventName.In("Load", "PreRender"))
                throw new ArgumentOutOfRangeException("eventName");

            var eventsField = typeof(Control).GetField("_occasionalFields", BindingFlags.Instance | BindingFlags.NonPublic);
            var occasionalFields = eventsField.GetValue(fromControl);
            if (occasionalFields == null)
                return null;

            var occasionalFieldsType = occasionalFields.GetType();
            var eventsProperty = occasionalFieldsType.GetField("Events", BindingFlags.Instance | BindingFlags.Public);

            object rawValue = eventsProperty.GetValue(occasionalFields);
            if (rawValue == null)
                return null;

            var eventHandlerList = rawValue as EventHandlerList;
            if (eventHandlerList == null)
                return null;

            var eventKeyField = typeof(Control).GetField("Event" + eventName, BindingFlags.Static | BindingFlags.NonPublic);

            var eventKey = eventKeyField.GetValue(fromControl);

            return eventHandlerList[eventKey] as EventHandler;
        }

        /// <summary>
        /// Serves the no-script iframe or link and expects exactly two query keys. While the thread
        /// is still rendering, it returns a page that refreshes every second. When rendering is
        /// done, it removes an r entry and wraps the content in a form that posts to the a URL in
        /// the top window.
        /// </summary>
        private static void OutputCachedIFrame(HttpContext ctx)
        {
            if (ctx == null)
                throw new ArgumentNullException("ctx");
            if (ctx.Request.QueryString.Keys.Count != 2)
                throw new InvalidOperationException("QueryString");

            // Keys[0] is taken as the cache-key parameter, which holds because Render writes r or
            // k before a.
            var cacheEntry = ctx.Cache.Get(ctx.Request.QueryString[ctx.Request.QueryString.Keys[0]]) as DelayRenderedWriter;

            if (cacheEntry == null)
            {
                ctx.Response.Write("The requested content is no longer available; the parent page may need to be refreshed.");
            }
            else
            {
                bool isRendering;
                // The flag is read under the writer's lock, the same lock the thread takes when
                // clearing it.
                lock (cacheEntry)
                    isRendering = cacheEntry.IsRendering;

                if (isRendering)
                {
                    ctx.Response.Write("<html>");
                    ctx.Response.Write("<head>");
                    ctx.Response.Write(
                        string.Format(
                            "<link rel=\"Stylesheet\" href=\"{0}\" />",
                            ctx.Request.ApplicationPath.TrimEnd('/') + "/Resources/Stylesheets/Common.css"
                        )
                    );
                    ctx.Response.Write("<meta http-equiv=\"refresh\" content=\"1\" />");
                    ctx.Response.Write("</head>");
                    ctx.Response.Write(
                        string.Format(
                            "<body><img src=\"{0}\" /> Loading...</body>",
                            ctx.Request.ApplicationPath.TrimEnd('/') + "/Resources/Images/Icons/status-pending.svg" // as above
                        )
                    );
                    ctx.Response.Write("</html>");
                }
                else
                {
                    // The entry is removed only when the content is served, so the refreshing page
                    // can keep polling the same key during rendering.
                    if (ctx.Request.QueryString.Keys[0] == "r")
                        ctx.Cache.Remove(ctx.Request.QueryString["r"]);

                    ctx.Response.Write("<html>");
                    ctx.Response.Write("<head>");
                    ctx.Response.Write(
                        string.Format(
                            "<link rel=\"Stylesheet\" href=\"{0}\" />",
                            ctx.Request.ApplicationPath.TrimEnd('/') + "/Resources/Stylesheets/Common.css"
                        )
                    );
                    ctx.Response.Write("</head>");
                    ctx.Response.Write("<body>");
                    ctx.Response.Write(
                        string.Format(
                            "<form method=\"post\" target=\"_top\" action=\"{0}\" >",
                            HttpUtility.HtmlAttributeEncode(ctx.Request.QueryString["a"])
                        )
                    );
                    ctx.Response.Write(cacheEntry.UnderlyingStringWriter.ToString());
                    ctx.Response.Write("</form>");
                    ctx.Response.Write("</body>");
                    ctx.Response.Write("</html>");
                }
            }
        }

        /// <summary>
        /// Serves the script's load call and expects a single query key, r or k.
        /// </summary>
        private static void OutputCached(HttpContext ctx)
        {
            if (ctx == null)
                throw new ArgumentNullException("ctx");
            if (ctx.Request.QueryString.Keys.Count != 1)
                throw new InvalidOperationException("QueryString");

            // With r, the entry is taken out of the cache before waiting, so a second request for
            // the same key gets the unavailable message.
            var cacheEntry = (ctx.Request.QueryString.Keys[0] == "r"
                ? ctx.Cache.Remove(ctx.Request.QueryString["r"])
                : ctx.Cache.Get(ctx.Request.QueryString["k"])) as DelayRenderedWriter;

            if (cacheEntry == null)
            {
                ctx.Response.Write("The requested content is no longer available; the parent page may need to be refreshed.");
            }
            else
            {
                // Polls every 10 ms until the thread finishes, with no time limit, so the request
                // waits as long as rendering takes.
                while (true)
                {
                    lock (cacheEntry)
                    {
                        if (!cacheEntry.IsRendering)
                            break;
                    }

                    System.Threading.Thread.Sleep(10);
                }

                ctx.Response.Write(cacheEntry.UnderlyingStringWriter.ToString());
            }
        }

        /// <summary>
        /// An HtmlTextWriter over a StringWriter whose text the handlers return. IsRendering is
        /// true from construction until the background thread finishes, and the thread and the
        /// handlers touch it only under a lock on the writer.
        /// </summary>
        private class DelayRenderedWriter : HtmlTextWriter
        {
            public DelayRenderedWriter(System.IO.StringWriter writer)
                : base(writer)
            {
                this.IsRendering = true;

                this.UnderlyingStringWriter = writer;
            }

            public System.IO.StringWriter UnderlyingStringWriter { get; private set; }

            public bool IsRendering { get; set; }

            override public void Write(string s)
            {
                base.Write(s);
            }
        }

        /// <summary>
        /// Chooses what the noscript element holds: a message, an iframe of the content, or a link
        /// that opens it. Any other value makes Render throw.
        /// </summary>
        public enum NoScriptBehaviors
        {
            None,
            IFrame,
            Link
        }
    }
}
