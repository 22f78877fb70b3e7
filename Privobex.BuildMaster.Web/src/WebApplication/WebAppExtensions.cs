/*
 * Provides web helpers: a client-disconnect cancellation token that falls back to one that never
 * cancels on hosts lacking the feature, and a mapping from a page or control type to the path of
 * its companion .css or .js resource. GetResourcePath builds that path from the type's full name.
 * The six side-by-side methods append the extension and wrap the path in a stylesheet or script
 * resource, using this assembly as the source.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Web;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication
{
    internal static class WebAppExtensions
    {
        /// <summary>
        /// Evaluated once, when the class is first used, so every later call reuses the same answer
        /// for the running host.
        /// </summary>
        private static readonly bool clientDisconnectedTokenSupported =
            HttpRuntime.IISVersion >= new Version(7, 5) && // only IIS 7.5 and later have this feature
            HttpRuntime.UsingIntegratedPipeline;           // only the integrated pipeline exposes this property, no matter what the version

        public static CancellationToken SafeGetClientDisconnectedToken(this HttpResponse response)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            // CancellationToken.None never signals, so callers can pass the result straight to
            // cancellable work. On unsupported hosts that work runs to completion even if the
            // client has gone.
            if (clientDisconnectedTokenSupported)
                return GetClientDisconnectedToken(response);
            else
                return CancellationToken.None;

            // A method of its own, compiled only when called: a runtime whose System.Web lacks the property
            // (Mono's) could not compile the method that names it.
            static CancellationToken GetClientDisconnectedToken(HttpResponse response) => response.ClientDisconnectedToken;
        }

        /// <summary>
        /// Maps a type to a lower-cased path relative to the WebApplication namespace, e.g.
        /// Privobex.BuildMaster.Web.WebApplication.Pages.Home becomes "/pages/home.cs". Only the
        /// first ".WebApplication." match counts, and nested types keep their '+'.
        /// </summary>
        public static string GetResourcePath(Type type)
        {
            // A null type throws NullReferenceException here rather than an ArgumentNullException.
            var fullName = type.FullName;

            var index = fullName.IndexOf(".WebApplication.");
            if (index < 0)
                throw new InvalidOperationException("Type must be in namespace Privobex.BuildMaster.Web.WebApplication");

            // Every remaining dot becomes a slash, so namespaces turn into folders. ToLower
            // without arguments follows the current culture.
            var trailingPath = fullName.Substring(index + ".WebApplication.".Length).Replace(".", "/") + ".cs";
            return ("/" + trailingPath).ToLower();
        }

        public static StylesheetResource GetSideBySideStyleSheetResource(this ISimpleControl control)
        {
            // GetExecutingAssembly returns the assembly holding this code, so the resource is tied
            // to it even for a control type declared elsewhere. For Pages.Home the path becomes
            // "/pages/home.cs.css".
            var assembly = Assembly.GetExecutingAssembly();
            var path = GetResourcePath(control.GetType()) + ".css";

            return new StylesheetResource(assembly, path, new ClientResource[0]);
        }
        public static JavascriptResource GetSideBySideJavaScriptResource(this ISimpleControl control)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Same mapping with ".js", so Pages.Home gives "/pages/home.cs.js".
            var path = GetResourcePath(control.GetType()) + ".js";

            return new JavascriptResource(assembly, path, new ClientResource[0]);
        }
        /// <summary>
        /// Same as the control overloads, but for pages. Only the runtime type decides the path.
        /// </summary>
        public static StylesheetResource GetSideBySideStyleSheetResource(this BuildMasterPage page)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var path = GetResourcePath(page.GetType()) + ".css";

            return new StylesheetResource(assembly, path, new ClientResource[0]);
        }
        public static JavascriptResource GetSideBySideJavaScriptResource(this BuildMasterPage page)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var path = GetResourcePath(page.GetType()) + ".js";

            return new JavascriptResource(assembly, path, new ClientResource[0]);
        }
        public static StylesheetResource GetSideBySideStyleSheetResource(this IPrivobexPage page)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var path = GetResourcePath(page.GetType()) + ".css";

            return new StylesheetResource(assembly, path, new ClientResource[0]);
        }
        public static JavascriptResource GetSideBySideJavaScriptResource(this IPrivobexPage page)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var path = GetResourcePath(page.GetType()) + ".js";

            return new JavascriptResource(assembly, path, new ClientResource[0]);
        }
    }
}
