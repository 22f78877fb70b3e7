// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>A handler that runs a method; the method (and its attributes) tell the module how to treat the request.</summary>
    public interface IDelegatingHttpHandler : IHttpHandler
    {
        MethodInfo Method { get; }
    }
}
