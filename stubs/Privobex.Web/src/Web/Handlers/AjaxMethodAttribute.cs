// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Handlers
{
    /// <summary>Marks a static method that scripts may call by URL: arguments from the query string or form, the result as JSON.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class AjaxMethodAttribute : Attribute
    {
    }
}
