/*
 * Hooks the ASP.NET request pipeline for the BuildMaster web application. On the first request it
 * sets up logging, extensions, encryption, control defaults, dynamic handler routes and forms
 * authentication. An exception from that setup is kept in a static field, and a handler registered
 * beforehand then answers matching requests with a plain-text 500. Each request then passes
 * through these steps in order. BeginRequestAsync normalizes /applications/N URLs and starts a
 * metric. AuthenticateRequestAsync picks an integrated, Basic or forms identity, and
 * AuthorizeRequestAsync turns that into an anonymous or directory user. PostMapRequestHandlerAsync
 * checks the license and secured tasks, swapping in redirect, 404 or 403 handlers. Error maps
 * exceptions to redirects, text or an error page, and EndRequestAsync finishes the metric. License
 * validity and loaded users are shared across requests through the application Cache.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Caching;
using System.Web.Routing;
using System.Web.Security;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Diagnostics;
using Privobex.BuildMaster.Extensibility.CustomTypes.DB;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Security;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing;
using Privobex.BuildMaster.Web.WebApplication.Pages.Error;
using Privobex.BuildMaster.Web.WebApplication.Security;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Extensibility.UserDirectories;
using Privobex.IO;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.DP;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;


namespace Privobex.BuildMaster.Web.WebApplication
{
    /// <summary>
    /// Sealed module whose overrides supply the product's authentication, authorization, licensing
    /// and error rules on top of PrivobexHttpModule.
    /// </summary>
    internal sealed class BuildMasterHttpModule : PrivobexHttpModule
    {
        /// <summary>
        /// Version of the assembly holding CoreConfig; it becomes PrivobexLib.ApplicationVersion
        /// and is passed to Loupe when telemetry is enabled.
        /// </summary>
        private static Version version = typeof(CoreConfig).Assembly.GetName().Version;
        /// <summary>
        /// Set only by the catch in BeginFirstRequestAsync and cleared nowhere in this class, so
        /// once set, CriticalErrorHandler keeps claiming requests until the application restarts.
        /// </summary>
        private static Exception applicationInitializationException = null;
        /// <summary>
        /// Splits an application URL into the numeric id (group 1) and the rest (group 2):
        /// "/applications/12/builds" gives "12" and "/builds", while "/applications/12abc" gives
        /// "12" and "abc".
        /// </summary>
        public static readonly Regex ApplicationIdRegex = new Regex("^/applications/(?<1>[0-9]+)(?<2>.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Runs work on the default thread-pool scheduler; Error's RunSync uses it so that blocking
        /// on an async error page does not wait on continuations queued to the request's
        /// synchronization context.
        /// </summary>
        private static readonly TaskFactory ahTaskFactory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        protected override bool IntegratedAuthenticationEnabled => Privobex.BuildMaster.BuildMasterConfig.Web.IntegratedAuthenticationEnabled;

        /// <summary>
        /// Returns null, skipping integrated login, when the handler type or the declaring type of
        /// a delegating handler's method has SkipIntegratedAuthenticationAttribute; a handler that
        /// is not delegating makes the second check null, which counts as "no attribute". Otherwise
        /// LOGON_USER is parsed, and the result is null when it is not an IUserDirectoryPrincipal.
        /// </summary>
        protected override string GetIntegratedAuthenticationUserName(HttpApplication app, string logonUser)
        {
            return
                (app.Context?.Handler?.GetType().GetCustomAttribute<SkipIntegratedAuthenticationAttribute>() == null
                && (app.Context?.Handler as Privobex.Web.Handlers.IDelegatingHttpHandler)?.Method?.DeclaringType.GetCustomAttribute<SkipIntegratedAuthenticationAttribute>() == null)
                    ? (WebSecurity.TryParseLogonUser(logonUser) as IUserDirectoryPrincipal)?.Name
                    : null;
        }

        /// <summary>
        /// Checks the credentials against the user directories and returns the principal's name, or
        /// null when the lookup yields nothing or not an IUserDirectoryPrincipal.
        /// </summary>
        protected override string ValidateUser(HttpApplication app, string userName, string password)
        {
            return (WebSecurity.GetUser(userName, password) as IUserDirectoryPrincipal)?.Name;
        }

        /// <summary>
        /// CriticalErrorHandler is registered before the real setup so that it is already in place
        /// when that setup throws. Every exception is swallowed here and recorded rather than
        /// rethrown.
        /// </summary>
        protected override async Task BeginFirstRequestAsync(HttpApplication app)
        {
            try
            {
                DynamicHttpHandling.AddHandler(new CriticalErrorHandler());
                await this.BeginFirstRequestAsyncInternal(app);
            }
            catch (Exception ex)
            {
                applicationInitializationException = ex;
            }
        }

        /// <summary>
        /// All work runs synchronously and the already-completed PrivobexLib.NullTask is returned;
        /// the steps run in the order written, and only the extension step tolerates its own
        /// failure.
        /// </summary>
        private Task BeginFirstRequestAsyncInternal(HttpApplication app)
        {
            PrivobexLib.ApplicationName = "BuildMaster";
            PrivobexLib.ApplicationVersion = version;

            // Telemetry is turned on only when the setting equals exactly 1.
            if (BuildMasterConfig.Diagnostics.CeipEnabled == 1)
            {
                Loupe.Enable("BuildMaster", "BuildMaster WebApp", version);
            }

            Logger.AddMessenger(new DatabaseErrorMessenger());

            try
            {
                // With the new extension loader, the shared CommonCachePath is used as the cache
                // directory; otherwise the cache goes to an "ExtTemp" folder under
                // CoreConfig.BaseWorkingDirectory.
                Privobex.BuildMaster.Extensibility.ExtensionsManager.SetEnvironmentConfiguration(
                    BuildMasterConfig.Extensions.ExtensionsPath,
                    BuildMasterConfig.Extensions.UseNewExtensionLoader ? BuildMasterConfig.Extensions.CommonCachePath : PathEx.Combine(CoreConfig.BaseWorkingDirectory, "ExtTemp"),
                    BuildMasterConfig.Extensions.BuiltInExtensionsPath,
                    BuildMasterConfig.Extensions.UseNewExtensionLoader
                );
            }
            catch (Exception ex)
            {
                // The failure is only logged, so initialization continues to WaitForInitialization
                // and the rest with whatever extension state results.
                Logger.Error("Could not set environment configuration for extensions: " + ex.Message + "; this usually means that the  System.WebTempPath, System.ServiceTempPath, Extensions.ExtensionsPath, or Extensions.BuiltInExtensionsPath are not set or invalid." +
                    "You can change these in All Settings.");
            }

            ConfigureEncryption();

            Privobex.BuildMaster.Extensibility.ExtensionsManager.WaitForInitialization();
            Privobex.BuildMaster.PlanExecuter.GlobalBuildMasterPlanValidator.Initialize();
            BuildMasterConfig.Web.RestartRequested = false;
            System.Net.WebRequest.DefaultWebProxy = BuildMasterConfig.Proxy.CreateFromConfig();
            // Database code records the signed-in web user's name when a web user context exists,
            // and "SYSTEM" otherwise, for example on background threads.
            BuildMasterDatabaseContext.SetGetUserNameDelegate(() => WebUserContext.IsAvailable ? ((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name : "SYSTEM");
            SetControlDefaults();
            ConfigureDynamicHttpHandling();
            ConfigureFormsAuthentication();

            // Mono has no account SID for the current user (WindowsIdentity.User is not implemented): its name stands in.
            BuildMasterConfig.System.WebId = Environment.OSVersion.Platform == PlatformID.Win32NT ? System.Security.Principal.WindowsIdentity.GetCurrent().User.Value : System.Security.Principal.WindowsIdentity.GetCurrent().Name;

            Privobex.BuildMaster.BuildMasterSdkConfig.Initialize();
            SimpleHandlers.Api.BuildMasterApiKeySecuredHandler.Initialize();

            // Activation runs in the background and is not awaited; ActivateKey catches its own
            // exceptions, so none escape the task.
            Task.Factory.StartNew(ActivateKey);

            return PrivobexLib.NullTask;
        }
        /// <summary>
        /// Registers default property values per control type: modal links and buttons get a
        /// 645×480 resizable window, buttons and tables get CSS classes, and the close button and
        /// AJAX blocks get fixed text.
        /// </summary>
        private static void SetControlDefaults()
        {
            ControlDefaulter.SetDefaultProperties<ModalHyperLink>(l =>
            {
                l.ModalHeight = 480;
                l.ModalWidth = 645;
                l.Resizable = true;
            });

            ControlDefaulter.SetDefaultProperties<OpenModalButtonLink>(l =>
            {
                l.ModalHeight = 480;
                l.ModalWidth = 645;
                l.Resizable = true;
            });

            ControlDefaulter.SetDefaultProperties<ButtonLink>(c =>
            {
                c.Class = "button solid";
            });

            ControlDefaulter.SetDefaultProperties<CloseModalButtonLink>(c =>
            {
                c.Class = "button solid grey";
                c.InnerText = "Close";
            });

            ControlDefaulter.SetDefaultProperties<StyledTable>(table =>
            {
                table.Class = "styled-table";
            });

            ControlDefaulter.SetDefaultProperties<AjaxBlock>(ab =>
            {
                // An AjaxBlock shows an "executing" info block reading "Loading..." until its
                // content arrives.
                ab.InnerHtml = InfoBlock.Executing("Loading...").ToString();
            });
        }

        private static void ConfigureFormsAuthentication()
        {
            FormsAuthentication.Initialize();

            // the Initialize method only allows your minimum required timeout to be 1 minute, so we have to
            // go around it and use reflection instead.
            var timeoutFieldInfo = typeof(FormsAuthentication).GetField("_Timeout", BindingFlags.Static | BindingFlags.NonPublic);
            // When the private field is not found, GetField returns null and the null-conditional
            // call leaves the timeout that Initialize set.
            timeoutFieldInfo?.SetValue(null, BuildMasterConfig.Web.FormsAuthenticationTimeout);
        }

        /// <summary>The product's own client files (/resources, /pages, /controls): embedded, else from the web root.</summary>
        internal static readonly ClientResourceHandler BmResourcesHandler = new ClientResourceHandler(typeof(Resources.WebResources).Assembly, true);

        /// <summary>
        /// Registers URL-matched handlers: legacy resource mappings, page-free pages, favicon, the
        /// two library resource assemblies, the product's own resources, an old artifact URL and a
        /// stub for missing side-by-side files.
        /// </summary>
        private static void ConfigureDynamicHttpHandling()
        {
            DynamicHttpHandling.AddHandler(new MappedResourceHandler());
            DynamicHttpHandling.AddHandler(new BuildMasterPageFreeHandler(typeof(BuildMasterHttpModule).Assembly));
            // "/favicon.ico" in any case is redirected to the icon under /resources/images.
            DynamicHttpHandling.AddHandler(a => a.Url.Equals("/favicon.ico", StringComparison.OrdinalIgnoreCase), a => new RedirectHandler("/resources/images/favicon.ico", false, false).GetHttpHandler(a));
            // The trailing slash keeps this prefix from matching "/resources/PrivobexLibWeb..."
            // because the character after "PrivobexLib" there is "W", not "/"; that path falls to
            // the next line instead.
            DynamicHttpHandling.AddHandler(a => a.Url.StartsWith("/resources/PrivobexLib/", StringComparison.OrdinalIgnoreCase), new ClientResourceHandler(typeof(PrivobexLibCR).Assembly, "/resources"));
            DynamicHttpHandling.AddHandler(a => a.Url.StartsWith("/resources/PrivobexLibWeb", StringComparison.OrdinalIgnoreCase), new ClientResourceHandler(typeof(PrivobexLibWebCR).Assembly, "/resources"));
            DynamicHttpHandling.AddHandler(a => a.Url.StartsWith("/resources", StringComparison.OrdinalIgnoreCase) ||
                a.Url.StartsWith("/pages", StringComparison.OrdinalIgnoreCase) ||
                a.Url.StartsWith("/controls", StringComparison.OrdinalIgnoreCase),
                BmResourcesHandler);
            // Both the literal "+" and the URL-encoded "%2B" spelling of the nested type name are
            // matched. These StartsWith calls pass no comparison type, so they are case-sensitive,
            // unlike the other prefixes.
            DynamicHttpHandling.AddHandler(
                a => a.Url.StartsWith("/0x44/BuildMaster/Privobex.BuildMaster.Web.WUtil+Builds/DownloadArtifact") || 
                a.Url.StartsWith("/0x44/BuildMaster/Privobex.BuildMaster.Web.WUtil%2BBuilds/DownloadArtifact"),
                new RedirectHandler("/artifacts/download", true, true));

            // This predicate overlaps with the /pages and /controls cases above; this handler
            // never serves a file but answers with a one-line comment body.
            DynamicHttpHandling.AddHandler(
                a => a.Url.StartsWith("/pages", StringComparison.OrdinalIgnoreCase) || a.Url.StartsWith("/controls", StringComparison.OrdinalIgnoreCase),
                args => new Handler(ctx =>
                    {
                        // The type is chosen by the physical path's ending with a case-sensitive
                        // test: "site.css" gives text/css, "app.js" gives application/javascript,
                        // and "SITE.CSS" or anything else gives text/plain.
                        ctx.Response.ContentType = ctx.Request.PhysicalPath.EndsWith(".css") ? "text/css" : ctx.Request.PhysicalPath.EndsWith(".js") ? "application/javascript" : "text/plain";
                        ctx.Response.Write("/* Side-by-side CSS or JS content does not exist */");
                    }
            ).GetHttpHandler(args));
        }

        /// <summary>
        /// Acts both as the handler factory and as the IHttpHandler it returns, so a single
        /// registered instance serves every request it claims.
        /// </summary>
        private sealed class CriticalErrorHandler : Handler, IHttpHandler
        {
            public override IHttpHandler GetHttpHandler(GetHandlerParams args)
            {
                // The handler claims a request when initialization failed, or when the path is
                // exactly "/error" (case-sensitive) with a non-empty fullMessage query value.
                // Otherwise it returns null and leaves the request to other handlers.
                if (BuildMasterHttpModule.applicationInitializationException == null && (args.Context.Request.Path != "/error" || string.IsNullOrEmpty(args.Context.Request.QueryString["fullMessage"])))
                    return null;

                return this;
            }

            /// <summary>
            /// The instance keeps no per-request state; everything comes from the context or the
            /// static field.
            /// </summary>
            bool IHttpHandler.IsReusable => true;

            void IHttpHandler.ProcessRequest(HttpContext context)
            {
                context.Response.ContentType = "text/plain";
                // Both outcomes answer with status 500 as plain text.
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;

                if (BuildMasterHttpModule.applicationInitializationException != null)
                {
                    // The full exception, including its stack trace, is written after the fixed
                    // header text.
                    context.Response.Write("A critical error occurred during application initialization; this will require a restart of the web application to resolve\n\n" + BuildMasterHttpModule.applicationInitializationException?.ToString());
                    return;
                }

                context.Response.Write("A critical error occurred processing the request\n\n");
                try
                {
                    // fullMessage is read as Base64 whose bytes are raw Deflate data holding UTF-8
                    // text. Bad Base64 or bad compressed data throws and is caught below.
                    using (var ms = new MemoryStream(Convert.FromBase64String(context.Request.QueryString["fullMessage"]), false))
                    using (var z = new DeflateStream(ms, CompressionMode.Decompress))
                    using (var sr = new StreamReader(z, PrivobexLib.UTF8Encoding))
                    {
                        context.Response.Write(sr.ReadToEnd());
                    }
                }
                catch (Exception ex)
                {
                    // A decoding failure is appended to the same response, so the client still
                    // gets the 500 header line followed by the exception text.
                    context.Response.Write("[ERROR]: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Activates the existing key in the background; do not wait for this to finish before continuing.
        /// </summary>
        private static void ActivateKey()
        {
            try
            {
                // Activation is attempted only when a license key exists and its activation code
                // is not valid; without a key nothing happens.
                if (LicensingInformation.Current.LicenseKey != null && !LicensingInformation.Current.IsActivationCodeValid)
                {
                    LicensingInformation.AutoActivateOnce();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Debug level only, because ValidateLicense retries
                // activation on a later licensed request.
                Logger.Log(MessageLevel.Debug, "Auto-activation failed for the license key: " + ex.Message, "Activation", ex.StackTrace);
            }
        }

        private static void ConfigureEncryption()
        {
            // The app setting Persistence.EncryptionKey takes precedence over the unprotected
            // shared-config key. A value whose length is not exactly 32 characters, or that is
            // whitespace-only, goes to the "no key" warning branch.
            string encryptionKey = AH.CoalesceString(ConfigurationManager.AppSettings["Persistence.EncryptionKey"], AH.Unprotect(Privobex.BuildMaster.Configuration.SharedConfig.EncryptionKey));
            if (!string.IsNullOrWhiteSpace(encryptionKey) && encryptionKey.Length == 32)
            {
                try
                {
                    var key = new byte[16];
                    for (int i = 0; i < key.Length; i++)
                    {
                        // Each pair of hex characters becomes one byte: characters 0–1 give key[0]
                        // and characters 30–31 give key[15]. A non-hex pair throws
                        // FormatException, which leads to the warning below, and the encryption
                        // mode is left unchanged.
                        key[i] = byte.Parse(encryptionKey.Substring(i * 2, 2), NumberStyles.HexNumber);
                    }

                    Persistence.SetEncryptionMode(PersistenceEncryptionMode.Rijndael, key);
                }
                catch (Exception ex)
                {
                    Logger.Warning("Could not set encryption key: " + ex.Message);
                }
            }
            else
            {
                Logger.Warning("No encryption key is configured. Credentials will be stored in plain text.");
            }
        }

        /// <summary>
        /// A true result bypasses authentication, authorization and the license check alike. ".axd"
        /// matches anywhere in the path and case-sensitively, while every other entry is a
        /// case-insensitive prefix, so "/healthz" or "/api/anything" also match.
        /// </summary>
        private static bool SkipAuthentication(string url)
        {
            return
                url.Contains(".axd")
                || url.StartsWith("/log-in", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/log-off", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/Errors/", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/Resources/", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/Pages/", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/Controls/", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/favicon.ico", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/TriggerBuild.ashx", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/trigger-build", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/Api.asmx", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/api/", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/health", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/debug/", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/0x44/BuildMaster.Web.WebApplication/Privobex.BuildMaster.Web.WebApplication.Pages.LogInPage/LogIn", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("/administration/security/built-in/change-password-login", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Authentication is chosen in a fixed order: exempt URL, then integrated login from
        /// LOGON_USER, then Basic credentials from the Authorization header, and finally forms
        /// authentication.
        /// </summary>
        protected override Task AuthenticateRequestAsync(HttpApplication app)
        {
            if (SkipAuthentication(app.Context.Request.Url.AbsolutePath))
                return Complete;

            var authorizationHeader = app.Context.Request.Headers["Authorization"] ?? string.Empty;

            var logonUser = app.Context.Request.ServerVariables["LOGON_USER"];
            // The raw LOGON_USER value is stored in the request items before anything replaces
            // Context.User, so later stages of this request can read it.
            app.Context.Items["ORIGINAL_LOGON_USER"] = logonUser;

            if (BuildMasterConfig.Web.IntegratedAuthenticationEnabled && !string.IsNullOrEmpty(logonUser))
            {
                IUserDirectoryUser integratedUser = WebSecurity.TryParseLogonUser(logonUser);
                if (integratedUser != null)
                {
                    // The principal is built with an empty role array; permissions come from the
                    // directory user loaded later in AuthorizeRequestAsync.
                    app.Context.User =  new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(integratedUser.Name) , new string[0]);
                    WUtil.Authentication.IsAuthenticatedUsingIntegratedAuthentication = true;
                    return Complete;
                }

                Logger.Log(MessageLevel.Debug, "Integrated authentication is enabled and LOGON_USER was set to \"" + logonUser + "\", but attempting to parse the value of LOGON_USER failed. " +
                    "Will either use credentials supplied via Basic authentication or revert to Forms-based authentication.", "HTTP");
            }

            // A Basic header decides the scheme on its own: if its credentials fail, Context.User
            // is left unchanged and forms authentication is not tried.
            if (authorizationHeader.StartsWith("Basic "))
            {
                // The Base64 payload is decoded with the request's content encoding. Invalid
                // Base64 throws FormatException, which reaches Error.
                var token = app.Context.Request.ContentEncoding.GetString(Convert.FromBase64String(authorizationHeader.Substring("Basic ".Length)));

                // The split is limited to two parts so a colon in the password survives:
                // "alice:pa:ss" gives "alice" and "pa:ss". A token with no colon, such as "alice",
                // is padded to "alice" and an empty password.
                var tokenParts = token.Split(new[] { ':' }, 2);
                if (tokenParts.Length != 2)
                    tokenParts = new[] { tokenParts[0], string.Empty };

                var user = WebSecurity.GetUser(tokenParts[0], tokenParts[1]);

                if (user != null)
                    app.Context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(user.Name) , new string[0]);
            }
            else
            {
                AttemptFormsAuthentication(app.Context);
            }

            return Complete;
        }
        /// <summary>
        /// Relies on Context.User from AuthenticateRequestAsync. An unauthenticated request becomes
        /// anonymous; an authenticated one gets its directory user loaded into WebUserContext and,
        /// when license terms apply, recorded as a named user.
        /// </summary>
        protected override async Task AuthorizeRequestAsync(HttpApplication app)
        {
            if (!SkipAuthentication(app.Context.Request.Url.AbsolutePath))
            {
                if (!app.Context.User.Identity.IsAuthenticated)
                {
                    app.Context.User = AnonymousPrincipal.Instance;
                    // The anonymous user is set before the checks below, which read
                    // UserContext.Current.
                    WebUserContext.SetUser(AnonymousPrincipal.Instance);

                    // Anonymous access continues when the license type is Basic, anonymous access
                    // is enabled, or the anonymous user may perform at least one task; otherwise
                    // the request is redirected to the log-in page and the response ends.
                    if (LicensingInformation.Current.LicenseKey?.LicenseType == BuildMasterLicenseType.Basic
                        || BuildMasterConfig.Web.AnonymousAuthenticationEnabled
                        || UserContext.Current.CanPerformAnyTask())
                    {
                        return;
                    }

                    app.Context.Response.Redirect(LogInPage.BuildUrl(true), true);
                }
                else
                {
                    IUserDirectoryUser user = LoadUserFromCache(app);
                    // The SecurityException names the user and every active directory; Error turns
                    // it into a 403 page or a text 403.
                    if (user == null) throw new SecurityException($"User {app.Context.User.Identity.Name} not found in directory {string.Join(", ", WebSecurity.ActiveUserDirectories.Select(d => d.GetDescription()))}.");
                    WebUserContext.SetUser(user);

                    // A signed-in user who may perform no task is sent to the overview page.
                    // Requests for "/" and for "/0x44/" paths pass through without redirecting,
                    // and the return also skips named-user recording.
                    if (!UserContext.Current.CanPerformAnyTask())
                    {
                        if (app.Context.Request.Url.AbsolutePath != "/" && !app.Context.Request.Url.AbsolutePath.StartsWith("/0x44/"))
                            app.Context.Response.Redirect(BuildMasterOverviewPage.BuildUrl(), true);

                        return;
                    }

                    var context = new BuildMasterDatabaseContext(commit: false);
                    var namedUser = await context.Security_GetNamedUserAsync(user.Name);
                    // A user missing from the named-user list is added only when the license key
                    // defines MaxFullUsers; without a key, or without that limit, nothing is
                    // recorded.
                    if (namedUser == null)
                    {
                        var maxFullUsers = LicensingInformation.Current.LicenseKey?.MaxFullUsers;
                        if (maxFullUsers.HasValue)
                        {
                            await context.Security_AddNamedUserAsync(user.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the handler is mapped. A cheap list of exemptions runs first, then a full
        /// check whose success is cached for the whole application. A LicensingException replaces
        /// the handler with a redirect to the licensing page, and other exceptions propagate to the
        /// caller.
        /// </summary>
        private static void ValidateLicense(HttpApplication app)
        {
            // The handler is never null here because PostMapRequestHandlerAsync returns before
            // this call when none was mapped.
            var handler = app.Context.Handler;

            // Requests without a user name, which includes anonymous ones, skip the license check
            // entirely.
            if (string.IsNullOrEmpty(app.Context.User.Identity.Name))
                return;
            if (SkipAuthentication(app.Context.Request.Url.AbsolutePath))
                return;

            // The flag sits in the application-wide Cache, so one successful check exempts all
            // users. The expiry is sliding, so requests every 4 minutes keep the 5-minute entry
            // alive indefinitely.
            if (app.Context.Cache[CacheKeys.inedobm_licensevalid] != null)
                return;

            var delegating = handler as Privobex.Web.Handlers.IDelegatingHttpHandler;
            // Redirect handlers are exempt, so the redirect to the licensing page can itself be
            // served.
            if (delegating != null && delegating.Method.DeclaringType == typeof(RedirectHandler))
                return;

            if (handler.GetType().GetCustomAttribute<LicenseNotRequiredAttribute>() != null)
                return;

            var licenseable = handler as ILicenseable;
            if (licenseable != null && !licenseable.LicenseRequired)
                return;

            if (delegating != null)
            {
                if (delegating.Method.GetCustomAttribute<LicenseNotRequiredAttribute>() != null)
                    return;
                if (delegating.Method.DeclaringType.GetCustomAttribute<LicenseNotRequiredAttribute>() != null)
                    return;
            }

            try
            {
                var lic = LicensingInformation.Current;
                if (!lic.IsLicenseKeyValid || lic.IsLicenseKeyExpired)
                    throw new LicensingException(lic.LicenseKeyStatusDescription);

                if (!lic.IsActivationCodeValid)
                {
                    try
                    {
                        // Auto-activation failures are logged and swallowed; the check below
                        // decides whether the request may still go on.
                        LicensingInformation.AutoActivateOnce();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(MessageLevel.Error, "Unable to auto-activate license. Error was: " + ex.Message, "Activation", ex.StackTrace);
                    }

                    // The licensing state is read again because the activation attempt may have
                    // replaced it.
                    lic = LicensingInformation.Current;
                }

                // An unactivated key is still accepted while the activation grace period lasts.
                if (!lic.IsActivationCodeValid && !lic.InActivationGracePeriod)
                    throw new ActivationException(lic.ActivationCodeStatusDescription);

                // The success flag is cached only after the compliance check returns.
                LicensingInformation.ValidateCompliance();

                // Cache.Add does not replace an entry that already exists, so concurrent requests
                // that all pass the check keep the first flag.
                app.Context.Cache.Add(
                    CacheKeys.inedobm_licensevalid,
                    new object(),
                    null,
                    Cache.NoAbsoluteExpiration,
                    TimeSpan.FromMinutes(5),
                    CacheItemPriority.Normal,
                    null
                );
            }
            catch (LicensingException)
            {
                // The handler is replaced rather than the response redirected directly, so the
                // request goes on to the security checks and execution with the redirect handler.
                app.Context.Handler = new RedirectHandler(LicensingOverviewPage.BuildUrl(), usesAppRoot: false).GetHttpHandler(new GetHandlerParams(app.Context, null, null, null));
            }
        }
        // A page, handler or method names its task by either attribute: this web assembly's or Privobex.Security's.
        private static System.Collections.Generic.IEnumerable<SecuredTask> GetSecuredTasks(MemberInfo member) =>
            member.GetCustomAttributes<SecuredTaskRequiredAttribute>().Select(a => a.Task)
                .Concat(member.GetCustomAttributes<Privobex.Security.SecuredTaskRequiredAttribute>().Select(a => (SecuredTask)a.Task));

        /// <summary>
        /// Chooses one of three ways to check privileges. A handler implementing
        /// IPrivilegesValidator checks itself. A delegating handler's tasks come from its method,
        /// or else its declaring type, scoped by query-string ids. Any other handler's tasks come
        /// from its type, scoped by interface-supplied ids. A denial throws
        /// SecuredTaskDeniedException, which the caller turns into a 403.
        /// </summary>
        private static void ValidateSecurityTasks(HttpApplication app)
        {
            var handler = app.Context.Handler;
            var user = UserContext.Current;

            var handlerPrivilegeValidator = handler as IPrivilegesValidator;
            if (handlerPrivilegeValidator != null)
            {
                handlerPrivilegeValidator.ValidatePrivileges();
            }
            else
            {
                var delegating = handler as IDelegatingHttpHandler;
                if (delegating != null)
                {
                    var methodInfo = delegating.Method;
                    // A method marked ForceManualTaskValidationAttribute gets no attribute-based
                    // check here.
                    if (methodInfo.GetCustomAttribute<ForceManualTaskValidationAttribute>() == null)
                    {
                        var securedTasks = GetSecuredTasks(methodInfo);
                        // Method-level tasks replace type-level ones rather than adding to them: a
                        // method marked with task A in a class marked with task B is checked for A
                        // only.
                        if (!securedTasks.Any())
                            securedTasks = GetSecuredTasks(methodInfo.DeclaringType);

                        foreach (var task in securedTasks)
                            user.ValidatePrivileges(
                                task,
                                applicationId: AH.ParseInt(app.Context.Request.QueryString["applicationId"]),
                                environmentId: AH.ParseInt(app.Context.Request.QueryString["environmentId"])
                            );
                    }
                }
                else
                {
                    int applicationId = 0;
                    var securedByApplication = handler as ISecuredByApplication;
                    if (securedByApplication != null)
                    {
                        // When a handler implements several of these interfaces, the first match
                        // wins: ISecuredByApplication, then IScopedByApplication, then
                        // IApplicationHandler. A null id becomes 0, and so does the lack of any
                        // such interface.
                        applicationId = securedByApplication.ApplicationId ?? 0;
                    }
                    else if (handler is IScopedByApplication scopedByApplication)
                    {
                        applicationId = scopedByApplication.ApplicationId ?? 0;
                    }
                    else if (handler is IApplicationHandler appHandler)
                    {
                        applicationId = appHandler.ApplicationId.Id;
                    }

                    int environmentId = 0;
                    var securedByEnvironment = handler as ISecuredByEnvironment;
                    if (securedByEnvironment != null)
                    {
                        environmentId = securedByEnvironment.EnvironmentId ?? 0;
                    }
                    else if (handler is IScopedByEnvironment scopedByEnvironment)
                    {
                        environmentId = scopedByEnvironment.EnvironmentId ?? 0;
                    }

                    // Every task listed on the handler type is checked against the same
                    // application and environment scope.
                    foreach (var privilege in GetSecuredTasks(handler.GetType()).Select(t => (BuildMasterSecuredTask)t))
                    {
                        user.ValidatePrivileges(
                            privilege,
                            applicationId,
                            environmentId
                        );
                    }

                    // The workflow pages' own checks and the older pages' TasksPerformed are made here too.
                    (handler as IPrivilegesValidater)?.ValidatePrivileges();
                    // Legacy pages also declare their tasks through GetTasksPerformed, and each is
                    // checked against the same scope.
                    if (handler is Privobex.BuildMaster.Web.Controls.LegacyPageBase legacyPage)
                    {
                        foreach (var task in legacyPage.GetTasksPerformed())
                            user.ValidatePrivileges((BuildMasterSecuredTask)task, applicationId, environmentId);
                    }
                }
            }
        }

        /// <summary>
        /// With only the built-in directory, the user is looked up on every request. Otherwise the
        /// user is cached for 30 minutes (sliding) under "inedobm_userinfo:" plus the identity
        /// name, and is reloaded whenever the inedobm_isadmin cookie is absent. A user that is not
        /// found yields null and is not cached.
        /// </summary>
        private IUserDirectoryUser LoadUserFromCache(HttpApplication app)
        {
            var user = UserContext.Current;
            if (WebSecurity.UsingOnlyBuiltIn)
            {
                return WebSecurity.GetUser(app.Context.User.Identity.Name);
            }
            else
            {
                const string key = "inedobm_userinfo:";

                string sessionKey = key + app.Context.User.Identity.Name;
                var cachedUserInfo = app.Context.Cache[sessionKey] as IUserDirectoryUser;
                // A browser without the cookie, such as a new session, forces a directory lookup
                // even when the user is already cached.
                if (app.Request.Cookies["inedobm_isadmin"] == null || cachedUserInfo == null)
                {
                    cachedUserInfo = WebSecurity.GetUser(app.Context.User.Identity.Name);

                    if (cachedUserInfo == null)
                    {
                        return null;
                    }

                    // Only the presence of this cookie is checked above; its value is not read
                    // anywhere in this class.
                    app.Response.Cookies.Add(new HttpCookie("inedobm_isadmin", "file_not_found"));
                    // If an entry already exists under this key, Cache.Add leaves it in place, and
                    // the freshly loaded user is used only for this request.
                    app.Context.Cache.Add(
                        sessionKey,
                        cachedUserInfo,
                        null,
                        Cache.NoAbsoluteExpiration,
                        TimeSpan.FromMinutes(30),
                        CacheItemPriority.Normal,
                        null
                    );
                }

                return cachedUserInfo;
            }
        }

        /// <summary>
        /// Runs first in each request. It starts the telemetry metric whose stopwatch measures the
        /// request, tells Internet Explorer to use its newest document mode, and redirects
        /// application URLs that are not in canonical form.
        /// </summary>
        protected override Task BeginRequestAsync(HttpApplication app)
        {
            if (Loupe.Enabled)
                app.Context.Items[RequestEventMetric.Key] = new RequestEventMetric(app.Context.Request.Url.AbsolutePath);

            if (!string.IsNullOrEmpty(app.Request.UserAgent) && app.Request.UserAgent.Contains("Trident"))
            {
                app.Response.AddHeader("X-UA-Compatible", "IE=edge");
            }

            var match = ApplicationIdRegex.Match(app.Context.Request.Url.AbsolutePath);
            if (match.Success)
            {
                // "/applications/5" and "/applications/5/" redirect to "/applications/5/overview",
                // and "/applications/5builds" redirects to "/applications/5/builds";
                // "/applications/5/builds" is left as is.
                if (string.IsNullOrEmpty(match.Groups[2].Value) || match.Groups[2].Value == "/")
                    app.Response.Redirect("/applications/" + match.Groups[1].Value + "/overview");
                else if (match.Groups[2].Value[0] != '/')
                    app.Response.Redirect("/applications/" + match.Groups[1].Value + "/" + match.Groups[2].Value);
            }

            return Complete;
        }

        /// <summary>
        /// Decides what actually runs. A missing handler becomes a 404 page, handler arguments are
        /// bound, the license is checked, and then the secured tasks. A denied task becomes a 403
        /// page, and other exceptions propagate to Error.
        /// </summary>
        protected override Task PostMapRequestHandlerAsync(HttpApplication app)
        {
            try
            {
                var handler = app.Context.Handler;
                if (handler == null)
                {
                    // The 404 is logged at Debug level with the URL, user name and user agent,
                    // each falling back to "(unknown)".
                    app.Context.Handler = new ErrorPage(HttpStatusCode.NotFound, "404 Not Found", "There is no page or resource at the URL you requested: " + app.Request.Url.AbsolutePath);
                    Logger.Log(MessageLevel.Debug, "An \"HTTP 404 Not Found\" occurred in the web application", "HTTP", string.Format("URL: {0}\r\nUser: {1}\r\nUser Agent: {2}",
                        app.Context.Request.Url.ToString(),
                        (app.Context.User != null && app.Context.User.Identity != null && !string.IsNullOrEmpty(app.Context.User.Identity.Name)) ? app.Context.User.Identity.Name : "(unknown)",
                        AH.CoalesceString(app.Context.Request.UserAgent, "(unknown)")
                    ));
                    return Complete;
                }

                if (Loupe.Enabled)
                {
                    if (app.Context.Items[RequestEventMetric.Key] is RequestEventMetric metric)
                        metric.Handler = handler?.GetType().FullName;
                }

                // Only these handler kinds have their properties filled from the request
                // arguments; the binding runs before the checks, which may read those properties,
                // such as application ids.
                if (handler is BuildMasterPage || handler is DpPageBase || handler is BuildMasterSimplePage || handler is Privobex.Web.Handlers.Handler)
                    HttpArgumentProvider.InitializeArguments(handler, app.Context);

                ValidateLicense(app);

                try
                {
                    ValidateSecurityTasks(app);
                }
                catch (SecuredTaskDeniedException ex)
                {
                    // Only SecuredTaskDeniedException becomes a 403 page; every other exception
                    // from the checks propagates to Error.
                    app.Context.Handler = new ErrorPage(HttpStatusCode.Forbidden, "403 Forbidden", ex.Message);
                }
                

                return Complete;
            }
            finally
            {
                // The finally block runs on every exit, including the 404 return and thrown
                // exceptions. Any async handler, including one set above, ends up wrapped in
                // AsyncHandlerWrapper.
                var handler = app.Context.Handler;
                if (handler is IHttpAsyncHandler asyncHandler)
                    app.Context.Handler = new AsyncHandlerWrapper(asyncHandler);
            }

        }

        protected override void Error(HttpApplication app)
        {
            void RunSync(Func<Task> func)
            {
                // The task runs on the thread-pool scheduler, Unwrap flattens the inner task, and
                // GetResult blocks and rethrows the original exception rather than an
                // AggregateException.
                BuildMasterHttpModule.ahTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
            }

            var ex = app.Context.Error;
            if (ex == null)
                return;
            
            // Failures to load a user directory or to find a user redirect to dedicated error
            // pages that carry the ids and names, and nothing is logged.
            if (ex is UserDirectoryLoadException udle)
            {
                app.Context.Response.Redirect(UserDirectoryErrorPage.BuildUrl(udle.Id, udle.Name));
                return;
            }

            if (ex is UserNotFoundException unfe)
            {
                app.Context.Response.Redirect(UserNotFoundErrorPage.BuildUrl(unfe.UserName, unfe.DirectoryName));
                return;
            }

            // An HttpException that wraps no other exception is sent as plain text with its own
            // status code, for example 404 with its message. Nothing is written when the client
            // has already disconnected.
            if (ex is HttpException ehe && ex.InnerException == null)
            {
                if (!app.Context.Response.IsClientConnected)
                    return;

                app.Context.Response.Clear();
                app.Context.Response.StatusCode = ehe.GetHttpCode();
                app.Context.Response.ContentType = "text/plain";
                app.Context.Response.Write(ex.Message);
                app.Context.Response.End();
                return;
            }

            // Every other exception is unwrapped to its innermost cause: an outer exception
            // wrapping a TargetInvocationException that wraps an InvalidOperationException leaves
            // the InvalidOperationException.
            while (ex.InnerException != null)
                ex = ex.InnerException;

            // Text output is used when the handler type has WriteExceptionsAsTextAttribute, or
            // when a delegating handler's method has that attribute or AjaxMethodAttribute.
            bool writeAsText = false;
            var handler = app.Context.Handler;
            if (handler?.GetType().GetCustomAttribute<WriteExceptionsAsTextAttribute>() != null)
            {
                writeAsText = true;
            }
            else if (app.Context.Handler is Privobex.Web.Handlers.IDelegatingHttpHandler delegating)
            {
                if (delegating.Method.GetCustomAttribute<WriteExceptionsAsTextAttribute>() != null || delegating.Method.GetCustomAttribute<AjaxMethodAttribute>() != null)
                {
                    writeAsText = true;
                }
            }

            if (writeAsText)
            {
                LogHttpException(MessageLevel.Error, app, ex);
                
                app.Context.Response.ContentType = "text/plain";
                app.Context.Response.Write(ex.Message);
                // ArgumentException and its subclasses give 400, SecurityException gives 403, and
                // anything else gives 500.
                app.Context.Response.StatusCode = ex is ArgumentException ? 400 : ex is SecurityException ? 403 : 500;
                app.Context.Response.End();
                return;
            }

            // Licensing failures redirect to the licensing overview without being logged; in text
            // mode they were already handled above as a 500.
            if (ex is LicensingException)
            {
                app.Response.Redirect(LicensingOverviewPage.BuildUrl());
                return;
            }

            LogHttpException(MessageLevel.Error, app, ex);

            // With custom error pages disabled, the exception is logged and Context.Error is left
            // set for the platform's default handling.
            if (!BuildMasterConfig.Web.CustomErrorPageEnabled)
                return;

            try
            {
                // A SecurityException gets a fixed 403 message so its details are not shown; other
                // exceptions show their message with status 500.
                ErrorPage error = ex is SecurityException ? new ErrorPage(HttpStatusCode.Forbidden, "Unauthorized Request", "You are not authorized for the requested task.") :
                               new ErrorPage(HttpStatusCode.InternalServerError, "Server Error", ex.Message);

                app.Context.Response.Clear();
                RunSync(() => error.ProcessRequestAsync(app.Context));
            }
            catch
            {
                // If rendering the error page throws, the client is redirected to the error page's
                // URL built from the exception.
                app.Response.Redirect(ErrorPage.BuildUrl(ex));
            }
        }

        /// <summary>
        /// Logs at the given level with the URL, referrer, user, user agent and full exception
        /// text; a missing referrer becomes "(not set)", and a missing user or agent becomes
        /// "(unknown)".
        /// </summary>
        public static void LogHttpException(MessageLevel level, HttpApplication app, Exception ex)
        {
            Logger.Log(level, "An error occurred in the web application: " + ex.Message, "HTTP", string.Format("URL: {0}\r\nReferrer: {1}\r\nUser: {2}\r\nUser Agent: {3}\r\nStack trace: {4}",
                app.Context.Request.Url.ToString(),
                (app.Context.Request.UrlReferrer != null) ? app.Context.Request.UrlReferrer.ToString() : "(not set)",
                (app.Context.User != null && app.Context.User.Identity != null && !string.IsNullOrEmpty(app.Context.User.Identity.Name)) ? app.Context.User.Identity.Name : "(unknown)",
                AH.CoalesceString(app.Context.Request.UserAgent, "(unknown)"),
                ex.ToString()
            ));
        }

        protected override Task EndRequestAsync(HttpApplication app)
        {
            // Any response ending with status 418 is sent as 401 Unauthorized.
            if (app.Context.Response.StatusCode == 418)
                app.Context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;

            if (Loupe.Enabled)
            {
                // The metric is finished here with the final status and Context.Error and then
                // written; its Duration is read at write time, covering the span from
                // BeginRequestAsync to this point.
                if (app.Context.Items[RequestEventMetric.Key] is RequestEventMetric metric)
                {
                    metric.StatusCode = app.Context.Response.StatusCode;
                    metric.Exception = app.Context.Error;
                    Gibraltar.Agent.Metrics.EventMetric.Write(metric);
                }
            }

            return base.EndRequestAsync(app);
        }

        /// <summary>
        /// One event per request, created in BeginRequestAsync, given its handler name in
        /// PostMapRequestHandlerAsync, and completed and written in EndRequestAsync.
        /// </summary>
        [Gibraltar.Agent.Metrics.EventMetric("Privobex", "Web", "Request")]
        private sealed class RequestEventMetric
        {
            /// <summary>
            /// The Type object is used as the key in Context.Items; no string key can equal it.
            /// </summary>
            public static readonly Type Key = typeof(RequestEventMetric);

            /// <summary>
            /// Starts counting when the metric is constructed, so Duration covers the request from
            /// that moment.
            /// </summary>
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();

            [Gibraltar.Agent.Metrics.EventMetricValue("StartTime", Gibraltar.Agent.Metrics.SummaryFunction.Count, null, Caption = "Start Time")]
            public DateTimeOffset StartTime { get; } = DateTimeOffset.Now;

            public RequestEventMetric(string url)
            {
                // Application ids are masked so metrics group by page: "/applications/42/builds"
                // is recorded as "/applications/<appId>/builds".
                var match = ApplicationIdRegex.Match(url);
                if (match.Success)
                    this.Url = "/applications/<appId>" + match.Groups[2].Value;
                else
                    this.Url = url;
            }

            [Gibraltar.Agent.Metrics.EventMetricValue("Url", Gibraltar.Agent.Metrics.SummaryFunction.Count, null, Caption = "URL")]
            public string Url { get; }
            [Gibraltar.Agent.Metrics.EventMetricValue("Handler", Gibraltar.Agent.Metrics.SummaryFunction.Count, null)]
            public string Handler { get; set; }
            [Gibraltar.Agent.Metrics.EventMetricValue("Duration", Gibraltar.Agent.Metrics.SummaryFunction.Average, "ms")]
            public TimeSpan Duration => this.stopwatch.Elapsed;
            [Gibraltar.Agent.Metrics.EventMetricValue("Exception", Gibraltar.Agent.Metrics.SummaryFunction.Count, null)]
            public Exception Exception { get; set; }
            [Gibraltar.Agent.Metrics.EventMetricValue("StatusCode", Gibraltar.Agent.Metrics.SummaryFunction.Count, null, Caption = "HTTP Status Code")]
            public int StatusCode { get; set; }
        }

        /// <summary>
        /// Names the application Cache entry whose presence marks the license as recently
        /// validated.
        /// </summary>
        public static class CacheKeys
        {
            public const string inedobm_licensevalid = "inedobm_licensevalid";
        }
    }
}
