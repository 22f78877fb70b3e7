using System;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using static Privobex.PrivobexLib.Util;
using System.Web;

[assembly: CR2Assembly(typeof(PrivobexLibCR2))]

namespace Privobex.Web.PageFree
{
    /// <summary>
    /// Base for server-rendered pages: a head holding client resources, then head content, then a
    /// form holding main content, rendered in that order.
    /// </summary>
    [Undisclosed]
    public abstract class PrivobexPageBase : Page, IPrivobexPage, IClientResourceHost, IClientResourceManagerHost
    {
        public static KeyValuePair<string, object> Arg(string name, object value) => new KeyValuePair<string, object>(name, value);

        // backing controls
        private IClientResourceManager ctlClientResourceManager = new ClientResourceManager2();
        /// <summary>
        /// Owned by the page and exposed through HeadContent; it renders after the HtmlHead, so it
        /// follows the resource tags.
        /// </summary>
        private Control ctlHeadContent = new Control();
        /// <summary>
        /// Main content lives inside an HtmlForm, so controls added through MainContent get a form
        /// context without each page creating one.
        /// </summary>
        private Control ctlMainContent = new HtmlForm();

        public PrivobexPageBase()
        {
            // The title comes from PageTitleAttribute on the concrete type; with no attribute the
            // Title is left untouched.
            var title = this.GetType().GetCustomAttribute<PageTitleAttribute>();
            if (title != null)
                this.Title = title.Title;

            var head = new HtmlHead();
            // The resource manager writes into the head at render time, so resources included
            // after construction still appear in the output.
            head.Controls.Add(new RenderDelegator(((ISimpleControl)ctlClientResourceManager).WriteHtml));
            base.Controls.Add(head);

            // add control to the web page in the order of rendering, breaking the default in the process.
            base.Controls.Add(this.ctlHeadContent);
            // the navigation bar, current user and notifications the page names, above the main content
            base.Controls.Add(new PageBars(this));
            // Children render in the order added, so the head, head content and form order here is
            // the page's output order.
            base.Controls.Add(this.ctlMainContent);

            // Forces the uplevel browser capabilities, whatever browser sent the request.
            this.ClientTarget = "uplevel";

            // IsModal is evaluated in the constructor, so it can depend only on the request, not
            // on anything set later in the page life cycle.
            if (this.IsModal())
            {
                // add client javascript that we require for modal windows
                IncludeClientResource(PrivobexLibCR2.inedojq_initmodal);
            }

            // addresses problem with HTTP ?args and httphandlers seam in asp.net not putting window.location.search before url parameters
            Web.HttpArgs.HttpArgumentProvider.InitializeArguments(this, Context);
            // Without this bit of code we get issues with $root when using modals
            AppRelativeVirtualPath = HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath;
        }

        public virtual ISimpleControl GetNavigationBar() => null;
        public virtual ISimpleControl GetCurrentUserControl() => null;
        public virtual ISimpleControl GetNotificationBar() => null;
        /// <summary>The script generation an older page was written against; null serves the newest.</summary>
        public virtual ResourceVersion TargetClientResourceVersion => null;

        private sealed class PageBars : Control
        {
            private readonly PrivobexPageBase page;
            public PageBars(PrivobexPageBase page) => this.page = page;
            protected override void Render(HtmlTextWriter writer)
            {
                using (var slim = new SlimHtmlTextWriter(writer))
                {
                    this.page.GetNavigationBar()?.WriteHtml(slim);
                    this.page.GetCurrentUserControl()?.WriteHtml(slim);
                    this.page.GetNotificationBar()?.WriteHtml(slim);
                }
            }
        }

        // used to register head scripts
        public ControlCollection HeadContent
        {
            get { return this.ctlHeadContent.Controls; }
        }

        // used to register page controls
        public ControlCollection MainContent
        {
            get { return this.ctlMainContent.Controls; }
        }

        /// <summary>
        /// Explicit implementation so IPrivobexPage gets the base Page context.
        /// </summary>
        HttpContext IPrivobexPage.Context { get { return base.Context; } }

        /// <summary>
        /// Null means the page has no help link; subclasses override this to supply one.
        /// </summary>
        public virtual string GetHelpUrl()
        {
            return null;
        }

        #region hide control collection (use proper property names)
        /// <summary>
        /// Setting the Obsolete error flag makes any use of Controls a compile error in subclasses,
        /// which steers them to MainContent or HeadContent instead of the raw tree.
        /// </summary>
        [Obsolete("Use MainContent property instead.", true)]
        protected new ControlCollection Controls
        {
            get { return this.MainContent; }
        }

        /// <summary>
        /// Gets or sets close modal options. If set, then the page will render a close window content instead of the full page.
        /// </summary>
        public CloseModalOptions CloseModalOptions { get; set; }
        #endregion

        public void IncludeClientResource(IClientResource script)
        {
            ctlClientResourceManager.IncludeClientResource(script);
        }

        /// <summary>The older controls' spelling of <see cref="IncludeClientResource"/>.</summary>
        public void IncludeScript(IClientResource script) => this.IncludeClientResource(script);

        /// <summary>
        /// CloseModalOptions takes priority over partial and full rendering; once it is set,
        /// nothing else of the page is written.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.RegisterRadioGroupsForEventValidation(this);
            if (this.CloseModalOptions != null)
            {
                this.RenderCloseWindow(writer, this.CloseModalOptions);
            }
            else
            {
                if (this.IsPartialRender())
                {
                    // if we are partial rendering, we have control name in the header specified by inedojq-partialrenderer
                    var controlName = Context.Request.Headers["inedojq-partialrender"];
                    // A missing header passes null, which PartialRender reports as not found.
                    this.PartialRender(writer, controlName);
                }
                else
                {
                    this.FullRender(writer);
                }
            }
        }

        /// <summary>
        /// Mono's radio button validates its group's posted value even when none of the group's radios is checked (nothing
        /// posted), where .NET validates only a checked one: a group's empty answer is registered as valid.
        /// </summary>
        private void RegisterRadioGroupsForEventValidation(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is System.Web.UI.WebControls.RadioButton radio && radio.GroupName.Length > 0)
                {
                    int i = radio.UniqueID.LastIndexOf(this.IdSeparator);
                    this.ClientScript.RegisterForEventValidation(i < 0 ? radio.GroupName : radio.UniqueID.Substring(0, i + 1) + radio.GroupName); // its name attribute
                }
                this.RegisterRadioGroupsForEventValidation(control);
            }
        }

        /// <summary>A writer that does not indent: Mono's multi-line text box writes its text after a new line, where an indenting writer puts its tabs into the text.</summary>
        protected override HtmlTextWriter CreateHtmlTextWriter(System.IO.TextWriter tw) => new HtmlTextWriter(tw, string.Empty);

        /// <summary>The layout a page is rendered in (popup windows), or null for the standard page with its bars.</summary>
        protected virtual FauxMasterPage FauxMasterPage => null;

        protected virtual void FullRender(HtmlTextWriter writer)
        {
            if (this.FauxMasterPage != null)
            {
                // the layout's page around the resources, the head content and the form, without the bars
                this.FauxMasterPage.Render(writer, new
                {
                    Title = HttpUtility.HtmlEncode(this.Title ?? string.Empty),
                    HeadContent = (Action<HtmlTextWriter>)(w => { using (var slim = new SlimHtmlTextWriter(w)) ((ISimpleControl)this.ctlClientResourceManager).WriteHtml(slim); this.ctlHeadContent.RenderControl(w); }),
                    MainContent = (Action<HtmlTextWriter>)this.ctlMainContent.RenderControl
                });
                return;
            }
            base.Render(writer);
        }

        /// <summary>
        /// data is a control ID passed to FindControl; a blank or unmatched ID writes an
        /// HTML-encoded message instead of throwing.
        /// </summary>
        protected virtual void PartialRender(HtmlTextWriter writer, string data)
        {
            // use the data field, and try to find the control with that data field.
            if (!String.IsNullOrWhiteSpace(data))
            {
                var ctl = this.FindControl(data);
                if (ctl != null)
                {
                    ctl.RenderControl(writer);
                    // Returning here keeps the fallback message out of a successful partial
                    // render.
                    return;
                }
            }

            // if we did not find the information we want, write out what we can not found
            writer.Write("PartialRender has not been implemented. (Data = " + HttpUtility.HtmlEncode(data ?? "null") + ")");
        }

        // pagefree close window faux master page
        private static readonly FauxMasterPage CloseModalFauxMasterPage = FauxMasterPage.LoadResource(typeof(PrivobexPageBase).Assembly, "CloseModalPage.html");
        /// <summary>
        /// Fills three placeholders of the embedded close-modal template: the parent redirect URL
        /// as a quoted JS string or null, the refresh flag as a JS boolean, and the args as JSON.
        /// </summary>
        protected virtual void RenderCloseWindow(HtmlTextWriter writer, CloseModalOptions options)
        {
            // We close the window with some script output after the close operation, can we do that?
            var jsScriptOutput = new LiteralControl((!String.IsNullOrEmpty(options.RedirectParentUrl)) ? HttpUtility.JavaScriptStringEncode(options.RedirectParentUrl, true) : "null");
            // JavaScript literals are lowercase; bool.ToString would give "True".
            var booleanTriggerRefresh = options.TriggerRefresh ? "true" : "false";
            // We pass some dynamic error handling of the dialog box here, we serialize them in a JSON format
            var modalArgs = new LiteralControl(PrivobexLib.Util.JavaScript.ToJson(options.CloseModalArgs));
            CloseModalFauxMasterPage.Render(writer, new { JsScriptOutput = jsScriptOutput, TriggerRefresh = booleanTriggerRefresh, ModalArgs = modalArgs });
        }
    }
}
