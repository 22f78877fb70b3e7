// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Runtime.Remoting.Messaging;
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>
    /// Lets a request's <see cref="HttpContext.Current"/> follow its task across awaits, as ASP.NET's own does: Mono's
    /// System.Web keeps it in the thread's (illogical) call context slot "c", which a continuation on another thread
    /// lacks; a logical slot of that name flows with the execution context and is read first.
    /// </summary>
    internal static class RequestContextFlow
    {
        private const string Slot = "c";

        /// <summary>Starts <paramref name="start"/> with the current request flowing into its continuations.</summary>
        public static T Run<T>(Func<T> start)
        {
            var context = HttpContext.Current;
            if (context == null)
                return start();

            CallContext.LogicalSetData(Slot, context);
            try
            {
                return start();
            }
            finally
            {
                // Back to the thread's own slot (setting the logical one cleared it): this thread goes on to other
                // requests, only the started task keeps this one.
                HttpContext.Current = context;
            }
        }
    }
}
