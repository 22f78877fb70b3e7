// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.Web.SideBySide
{
    /// <summary>
    /// A control's own script, kept beside its source: the type's namespace path after ".WebApplication."
    /// with its name, lower-cased, as "/controls/layout/tabs.cs.js", served from the control's assembly.
    /// </summary>
    public static class SideBySideExtensions
    {
        private const string WebApplication = ".WebApplication.";

        public static JavascriptResource GetSideBySideJavaScriptResource(this ISimpleControl control)
            => new JavascriptResource(GetType(control).Assembly, GetResourcePath(GetType(control)) + ".js");

        private static Type GetType(ISimpleControl control) => (control ?? throw new ArgumentNullException(nameof(control))).GetType();

        internal static string GetResourcePath(Type type)
        {
            var name = type.FullName;
            var index = name.IndexOf(WebApplication, StringComparison.Ordinal);
            if (index < 0)
                throw new InvalidOperationException("Type " + name + " is not in a WebApplication namespace, so it has no side-by-side resources.");
            return ("/" + name.Substring(index + WebApplication.Length).Replace('.', '/') + ".cs").ToLowerInvariant();
        }
    }
}
