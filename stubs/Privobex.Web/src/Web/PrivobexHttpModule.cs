// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using Privobex.Web.Handlers;

namespace Privobex.Web
{
    /// <summary>
    /// The web application's module: runs the first-request start-up once, authenticates (integrated user, then
    /// HTTP Basic through <see cref="ValidateUser"/>), maps each request to the handler <see cref="DynamicHttpHandling"/>
    /// gives it (null when none), and passes errors to <see cref="Error"/>. Products override the steps.
    /// </summary>
    public abstract class PrivobexHttpModule : IHttpModule
    {
        private static readonly object firstRequestLock = new object();
        private static Task firstRequest;

        protected static Task Complete => Task.CompletedTask;

        protected virtual bool IntegratedAuthenticationEnabled => false;

        public virtual void Init(HttpApplication app)
        {
            AddStep(app.AddOnBeginRequestAsync, this.OnBeginRequestAsync);
            AddStep(app.AddOnAuthenticateRequestAsync, this.AuthenticateRequestAsync);
            AddStep(app.AddOnAuthorizeRequestAsync, this.AuthorizeRequestAsync);
            AddStep(app.AddOnPostResolveRequestCacheAsync, this.MapHandlerAsync);
            AddStep(app.AddOnPostMapRequestHandlerAsync, this.OnPostMapRequestHandlerAsync);
            AddStep(app.AddOnEndRequestAsync, this.EndRequestAsync);
            app.Error += (s, e) => RequestContextFlow.Run(() => { this.Error((HttpApplication)s); return 0; });
        }

        public virtual void Dispose()
        {
        }

        private static void AddStep(Action<BeginEventHandler, EndEventHandler> add, Func<HttpApplication, Task> step)
        {
            add((sender, e, cb, state) => TaskAsyncResult.Begin(() => step((HttpApplication)sender), cb, state), TaskAsyncResult.End);
        }

        private async Task OnBeginRequestAsync(HttpApplication app)
        {
            Task first;
            lock (firstRequestLock)
                first = firstRequest ?? (firstRequest = this.BeginFirstRequestAsync(app));
            await first.ConfigureAwait(true);
            await this.BeginRequestAsync(app).ConfigureAwait(true);
        }

        /// <summary>Runs once, on the application's first request.</summary>
        protected virtual Task BeginFirstRequestAsync(HttpApplication app) => Complete;

        protected virtual Task BeginRequestAsync(HttpApplication app) => Complete;

        /// <summary>Sets the request's user: the integrated (Windows) user when enabled, else one given by HTTP Basic authentication.</summary>
        protected virtual Task AuthenticateRequestAsync(HttpApplication app)
        {
            var context = app.Context;
            if (this.IntegratedAuthenticationEnabled)
            {
                var logonUser = context.Request.ServerVariables["LOGON_USER"];
                if (!string.IsNullOrEmpty(logonUser))
                {
                    var name = this.GetIntegratedAuthenticationUserName(app, logonUser);
                    if (name != null)
                    {
                        context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(name), new string[0]);
                        return Complete;
                    }
                }
            }
            var authorization = context.Request.Headers["Authorization"] ?? string.Empty;
            if (authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string token;
                try
                {
                    token = context.Request.ContentEncoding.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                }
                catch (FormatException)
                {
                    return Complete;
                }
                var parts = token.Split(new[] { ':' }, 2);
                var name = this.ValidateUser(app, parts[0], parts.Length > 1 ? parts[1] : string.Empty);
                if (name != null)
                    context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(name), new string[0]);
            }
            return Complete;
        }

        /// <summary>
        /// Sets the request's user from the forms-authentication cookie when it holds a valid, unexpired ticket (renewed
        /// when past half its life, as sliding expiration asks); an invalid or expired cookie is removed.
        /// </summary>
        protected static void AttemptFormsAuthentication(HttpContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            var cookie = context.Request.Cookies[FormsAuthentication.FormsCookieName];
            if (string.IsNullOrEmpty(cookie?.Value))
                return;
            FormsAuthenticationTicket ticket;
            try
            {
                ticket = FormsAuthentication.Decrypt(cookie.Value);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is HttpException || ex is System.Security.Cryptography.CryptographicException)
            {
                ticket = null;
            }
            if (ticket == null || ticket.Expired || string.IsNullOrEmpty(ticket.Name))
            {
                context.Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, string.Empty) { Expires = new DateTime(1999, 1, 1), Path = FormsAuthentication.FormsCookiePath });
                return;
            }
            if (FormsAuthentication.SlidingExpiration)
            {
                var renewed = FormsAuthentication.RenewTicketIfOld(ticket);
                if (renewed != null && !ReferenceEquals(renewed, ticket))
                {
                    ticket = renewed;
                    var newCookie = new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket))
                    {
                        Path = FormsAuthentication.FormsCookiePath,
                        HttpOnly = true,
                        Secure = FormsAuthentication.RequireSSL
                    };
                    if (ticket.IsPersistent)
                        newCookie.Expires = ticket.Expiration;
                    context.Response.Cookies.Set(newCookie);
                }
            }
            context.User = new System.Security.Principal.GenericPrincipal(new FormsIdentity(ticket), new string[0]);
        }

        /// <summary>The user name of an integrated (Windows) logon, or null when it is not accepted.</summary>
        protected virtual string GetIntegratedAuthenticationUserName(HttpApplication app, string logonUser) => null;

        /// <summary>The name of the user the credentials identify, or null when they are not valid.</summary>
        protected virtual string ValidateUser(HttpApplication app, string userName, string password) => null;

        protected virtual Task AuthorizeRequestAsync(HttpApplication app) => Complete;

        private Task MapHandlerAsync(HttpApplication app)
        {
            var context = app.Context;
            var args = new GetHandlerParams(context, context.Request.HttpMethod, null, context.Request.PhysicalPath);
            context.Items[typeof(PrivobexHttpModule)] = DynamicHttpHandling.GetHttpHandler(args) ?? NoHandler;
            return Complete;
        }

        private static readonly object NoHandler = new object();

        /// <summary>
        /// After the handler is chosen: the context's Handler is the dynamic handler, or null when there is none (and
        /// no file of the web root, nor System.Web's WebResource.axd, answers the URL).
        /// </summary>
        protected virtual Task PostMapRequestHandlerAsync(HttpApplication app) => Complete;

        private Task OnPostMapRequestHandlerAsync(HttpApplication app)
        {
            var context = app.Context;
            var mapped = context.Items[typeof(PrivobexHttpModule)];
            if (mapped is IHttpHandler handler)
            {
                context.Handler = handler;
            }
            else if (mapped == NoHandler)
            {
                var path = context.Request.PhysicalPath;
                if ((string.IsNullOrEmpty(path) || !File.Exists(path)) && !(context.Handler is System.Web.Handlers.AssemblyResourceLoader))
                    context.Handler = null;
            }
            return this.PostMapRequestHandlerAsync(app);
        }

        protected virtual Task EndRequestAsync(HttpApplication app) => Complete;

        /// <summary>Handles an error of the request (app.Context.Error); by default System.Web's error page is shown.</summary>
        protected virtual void Error(HttpApplication app)
        {
        }
    }
}
