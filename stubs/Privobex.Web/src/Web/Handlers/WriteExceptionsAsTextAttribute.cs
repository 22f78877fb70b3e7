// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Handlers
{
    /// <summary>On a handler or delegate method: an error is answered as plain text (status 500) rather than an error page.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class WriteExceptionsAsTextAttribute : Attribute
    {
    }
}
