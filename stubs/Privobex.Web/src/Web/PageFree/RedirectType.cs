// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.PageFree
{
    /// <summary>How an alternate URL redirects to the canonical one (the value is the HTTP status code).</summary>
    public enum RedirectType
    {
        Temporary = 302,
        Moved301 = 301,
        MovedPermanently = 301,
        MovedPermanently_301 = 301,
        Permanent = 301,
        TemporaryRedirect = 307,
        TemporaryPreserveMethod = 307,
        Permanent307 = 308,
        /// <summary>Serves the page at the alternate URL too, without redirecting.</summary>
        Alternate = 200
    }
}
