// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.PageFree
{
    /// <summary>On a page or handler anyone may reach without logging in (the log-in page, the health check).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class AuthenticationNotRequiredAttribute : Attribute
    {
    }
}
