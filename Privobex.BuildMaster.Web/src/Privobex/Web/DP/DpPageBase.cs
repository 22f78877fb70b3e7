using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static Privobex.PrivobexLib.Util;
using Privobex.SlimController;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Newtonsoft.Json;
using System.Web;
using System.Web.UI;
using System.IO;
using System.Text;

namespace Privobex.Web.DP
{
    /// <summary>
    /// An starting point for creating websites and webpages. It will start with a Json object, and render with a data binding framework that just needs a view.
    /// 
    /// Something to note with the methods, all the methods are really one. The server first sends the data (call with json object), and 
    /// the server responds with what all the fields on the page should map too.
    /// </summary>
    public abstract class DpPageBase : SimpleHandler, IPrivobexPage, IClientResourceHost
    {
        /// <summary>
        /// Internal, so only classes in this assembly can derive; the generic DpPageBase below is
        /// the intended base.
        /// </summary>
        internal IClientResourceManager ctlClientResourceManager = new ClientResourceManager2();

        /// <summary>
        /// An internal constructor blocks subclassing from other assemblies.
        /// </summary>
        internal DpPageBase()
        {
        }

        // IClientResourceHost
        //
        public void IncludeClientResource(IClientResource script)
        {
            this.ctlClientResourceManager.IncludeClientResource(script);
        }
        //
        //

        // IPrivobexPage stuff
        public HttpContext Context
        {
            // Set in ProcessRequest before Initialize runs; it is null before that.
            get;
            internal set;
        }
        // Close modal is not supported
        public CloseModalOptions CloseModalOptions 
        {
            get;
            set;
        }
        public virtual string GetHelpUrl()
        {
            return null;
        }
        //
        // end IPrivobexPage
    
        // Not supported
        protected override sealed void ReleaseHandler(System.Web.IHttpHandler handler)
        {
            // These overrides are sealed, so subclasses cannot change handler lifetime, content
            // type, encoding or identity.
            base.ReleaseHandler(handler);
        }
        protected override sealed bool IsReusable
        {
            get
            {
                return base.IsReusable;
            }
        }
        protected override sealed string ResponseContentType
        {
            get
            {
                return base.ResponseContentType;
            }
        }
        protected override sealed System.Text.Encoding ResponseContentEncoding
        {
            get
            {
                return base.ResponseContentEncoding;
            }
        }
        public override sealed int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override sealed bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override sealed string ToString()
        {
            return base.ToString();
        }
    }

    /// <summary>
    /// A base class for creating server/client created HTML output. This relies heavily on the Knockout.js bind framework.
    /// </summary>
    public abstract class DpPageBase<TDataIn, TDataOut> : DpPageBase
        where TDataIn : class, new()
        where TDataOut : class, new()
    {
        /// <summary>
        /// Unlike PrivobexPageBase, a missing PageTitleAttribute sets Title to null explicitly.
        /// </summary>
        public DpPageBase()
        {
            var title = this.GetType().GetCustomAttribute<PageTitleAttribute>();
            this.Title = title != null ? title.Title : null;
        }

        public string PostUrl { get; set; }

        /// <summary>
        /// A URL to redirect to after the post has completed. Depending on how the partial post/get works, this may not be supported.
        /// </summary>
        public string RedirectUrl { get; set; }

        protected virtual StylesheetResource GetStylesheetResource()
        {
            // Resource paths come from GetBaseResourcePath lowercased. For example, "Pages/Foo"
            // gives "pages/foo.css" and "pages/foo.js".
            return new StylesheetResource(GetBaseResourcePath().ToLower() + ".css");
        }
        protected virtual JavascriptResource GetJavascriptResource()
        {
            return new JavascriptResource(GetBaseResourcePath().ToLower() + ".js");
        }

        /// <summary>
        /// Gets the title of the page
        /// </summary>
        protected string Title
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the refresh interval, in seconds, to refresh the page.
        /// </summary>
        public int RefreshInterval { get; set; }

        private bool _initialized = false;
        /// <summary>
        /// Overrides must call base, otherwise ProcessRequest throws right after Initialize
        /// returns.
        /// </summary>
        protected virtual void Initialize()
        {
            _initialized = true;
        }
        protected virtual void IncludePageClientResources()
        {
            // add data providers resources (knockout.js, but control, and control data extender)
            this.IncludeClientResource(PrivobexLibCR2.DP);
            // Returning null from either getter skips that resource; the DP script is always
            // included first.
            var javascript = GetJavascriptResource();
            if (javascript != null)
            {
                this.IncludeClientResource(javascript);
            }
            var stylesheet = GetStylesheetResource();
            if (stylesheet != null)
            {
                this.IncludeClientResource(stylesheet);
            }
        }

        protected abstract string GetBaseResourcePath();

        /// <summary>
        /// Creates a faux master control. The result will be placed in the master faux master page as placeholder content.
        /// </summary>
        protected abstract ISimpleControl CreateMainContentControl();

        /// <summary>
        /// Sealed, so every request sets PostUrl and Context and verifies Initialize before any
        /// branch runs.
        /// </summary>
        protected override sealed void ProcessRequest(HttpContext context)
        {
            // unlike the normal method this is accessed from, do some inital work that the subclasses can not 
            // override (but subclasses can initialize before this happends).
            this.PostUrl = context.Request.Url.PathAndQuery;
            this.Context = context;
            this.Initialize();
            if (!this._initialized)
            {
                throw new InvalidOperationException("DpPageBase was not initialized; when overriding Initialize(), make sure to call base.Initialize()");
            }

            // three possible request types, just render the page (GET), post request with the default type of changing data, or post request with validation request
            if (String.Equals(context.Request.RequestType, "GET", StringComparison.OrdinalIgnoreCase))
            {
                // Resources are collected only for GET, because POST answers are bare JSON with no
                // head.
                this.IncludePageClientResources();

                using (var textWriter = new System.Web.UI.HtmlTextWriter(context.Response.Output))
                {
                    context.Response.ContentType = "text/html";
                    this.RenderPage(textWriter);
                }
            }
            else if (String.Equals(context.Request.RequestType, "POST", StringComparison.OrdinalIgnoreCase))
            {
                // The header picks the action: "default" processes data, "validate" checks one
                // property, and anything else throws.
                string requestType = context.Request.Headers["x-inedodp-ptype"];
                if (requestType == null)
                {
                    throw new InvalidOperationException("x-inedodp-ptype is missing");
                }

                // load data that we created
                TDataIn data = default(TDataIn);
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    // The body is deserialized as TDataIn for both post types; an empty body
                    // yields a null data object.
                    data = JsonConvert.DeserializeObject<TDataIn>(reader.ReadToEnd());
                }

                // based on request type, take an action
                switch (requestType)
                {
                    case "default":
                        var dataOut = this.ProcessData(data);

                        // The redirect goes in a response header because the body is the JSON
                        // result.
                        if (!string.IsNullOrEmpty(this.RedirectUrl))
                        {
                            context.Response.AddHeader("x-inedodp-redirect", this.RedirectUrl);
                        }

                        context.Response.ContentType = "application/json";
                        context.Response.Write(
                            JsonConvert.SerializeObject(dataOut)
                        );
                        break;
                    case "validate":
                        string validateRequest = context.Request.Headers["x-inedodp-vprop"];
                        if (string.IsNullOrEmpty(validateRequest))
                        {
                            throw new InvalidOperationException("x-inedodp-vprop is missing");
                        }

                        // property we want to validate
                        var validateProperty = typeof(TDataOut).GetProperty(validateRequest);
                        if (validateProperty == null)
                        {
                            throw new InvalidOperationException("Unknown x-inedodp-vprop for type:" + validateRequest);
                        }

                        // find server validation object, we should not get here if there is no server validator
                        var serverValidator = validateProperty.GetCustomAttribute<DpValidateAttribute>();
                        if (serverValidator == null)
                        {
                            throw new InvalidOperationException("Invalid x-inedodp-vprop for type:" + validateRequest);
                        }
                        if (serverValidator.ServerValidatorType == null)
                        {
                            throw new InvalidOperationException("Bad attribute on x-inedodp-vprop for type:" + validateRequest);
                        }

                        // The value is read by name from the posted data; a missing body or
                        // property gives null.
                        var dataProperty = typeof(TDataIn).GetProperty(validateRequest);
                        var validateData = data != null && dataProperty != null ? dataProperty.GetValue(data, null) : null;

                        // get validator type, convert
                        var isValid = ((IDpServerValidator)Activator.CreateInstance(serverValidator.ServerValidatorType)).Validate(validateRequest, validateData, data);

                        context.Response.ContentType = "application/json";
                        context.Response.Write(
                            JsonConvert.SerializeObject(isValid)
                        );
                        break;
                    default:
                        // handle incorrect type
                        throw new InvalidOperationException("Unknown x-inedodp-ptype header: " + requestType);
                }
            }
            else
            {
                throw new InvalidOperationException("Invalid request type.");
            }
        }

        // a virtual method indicating how the page should be rendered
        protected virtual void RenderAdditionalHeadContent(System.Web.UI.HtmlTextWriter writer)
        {
        }
        /// <summary>
        /// A virtual method that returns a javascript call to run on complete. Creates the instance of the view model and calls applyBindings.
        /// </summary>
        protected virtual void RenderJavascriptMethodInvoke(System.Web.UI.HtmlTextWriter writer)
        {
            // Builds the startup script as $(function(){ if (DpContext) (new
            // DpContext({...})).Initialize(); }), using the initial data as the model.
            TDataOut data = this.CreateInitialData();
            string binderName = this.GetType().Name;
            Dictionary<string, object> validators = this.getValidators(typeof(TDataOut));
            var computeds = this.getComputeds(typeof(TDataOut));

            var extenderSettings = new Dictionary<string, object> {
                { "RootElementId", "BodyContainer"},
                { "Data", data},
                { "Binder", binderName},
                { "PostUrl", this.PostUrl}
            };
            // RefreshInterval, Validators and Computed are written only when present, so the
            // client must treat them as optional.
            if (this.RefreshInterval > 0)
            {
                extenderSettings["RefreshInterval"] = this.RefreshInterval;
            }
            if (validators.Any())
            {
                extenderSettings["Validators"] = validators;
            }
            if (computeds.Any())
            {
                extenderSettings["Computed"] = computeds;
            }

            writer.Write("$(function(){");
            writer.Write(
                "if (DpContext) (new DpContext("
            );
            JavaScript.WriteJson(writer, extenderSettings);
            // Only the string literal is written here; the JSON argument is ignored.
            writer.Write(")).Initialize();",
                JavaScript.ToJson(extenderSettings)
            );

            writer.Write("});");
        }

        /// <summary>
        /// Keys are the prefix plus the property name; only top-level properties are scanned, and a
        /// duplicate key would throw.
        /// </summary>
        private Dictionary<string, object> getComputeds(Type type, string declaringTypeName = "", Dictionary<string, object> list = null)
        {
            list = list ?? new Dictionary<string, object>();

            foreach (var property in type.GetProperties())
            {
                var computed = property.GetCustomAttribute<DpComputedAttribute>();
                if (computed != null)
                {
                    list.Add(
                        declaringTypeName + property.Name,
                        JavaScript.Literal("function(){" + computed.Expression + "}")
                    );
                }
            }
            return list;
        }

        private Dictionary<string, object> getValidators(Type type, string declaringTypeName = "", Dictionary<string, object> list = null)
        {
            list = list ?? new Dictionary<string, object>();

            foreach (var property in type.GetProperties())
            {
                // Properties with neither a known type code nor validator settings give an empty
                // dictionary and are left out.
                var d = DpUtil.GetJsonDpValidatorProps(property.GetCustomAttribute<DpValidateAttribute>(), property.PropertyType);
                if (d.Any())
                {
                    list.Add(declaringTypeName + property.Name, d);
                }
            }
            return list;
        }

        /// <summary>
        /// A virtual method indicating which FauxMasterPage instance to use as a starting root for rendering the page using a HTML template.
        /// </summary>
        /// <returns></returns>
        protected abstract FauxMasterPage GetFauxMasterPage();
        protected virtual void RenderPage(System.Web.UI.HtmlTextWriter writer)
        {
            var body = CreateMainContentControl();

            {
                // we need to add a basic control here that registers itself as a resource handler, so we get the right resources even if we aren't a full web page
                var element = body as Element;
                if (element != null)
                {
                    element.SetClientResources(this);
                }
            }

            // Runs when the master page renders its head placeholder: resources first, then extra
            // head content, then the startup script.
            Action<HtmlTextWriter> head = w =>
            {
                ((ISimpleControl)this.ctlClientResourceManager).WriteHtml(w);
                this.RenderAdditionalHeadContent(w);

                // These tags go to the outer writer while the script body goes to w, so the output
                // is correct only when the two are the same writer.
                writer.Write("<script type=\"text/javascript\">");
                this.RenderJavascriptMethodInvoke(w);
                writer.Write("</script>");
            };

            object additionalReplacements = this.GetAdditionalFauxMasterPageReplacements();
            this.GetFauxMasterPage().Render(writer, new {
                Title = this.Title,
                Head = head,
                Body = body
            }, additionalReplacements);
        }

        /// <summary>
        /// Additional string replacements you can use, to add dynamic data to the the faux master page
        /// </summary>
        /// <returns></returns>
        protected virtual object GetAdditionalFauxMasterPageReplacements()
        {
            return null;
        }

        /// <summary>
        /// Process the data inputted from the client. This data will have been deserialized.
        /// </summary>
        public virtual TDataOut ProcessData(TDataIn data)
        {
            return this.CreateInitialData();
        }

        /// <summary>
        /// Creates the initial data, used to render with.
        /// </summary>
        public virtual TDataOut CreateInitialData()
        {
            return SlimActivator.CreateInstance<TDataOut>();
        }
    }
}
