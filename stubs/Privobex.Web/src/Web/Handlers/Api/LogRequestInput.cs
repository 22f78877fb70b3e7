// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Handlers.Api
{
    /// <summary>One API request as it is logged: the key given, the request and the response.</summary>
    public sealed class LogRequestInput
    {
        /// <summary>The key text the request gave, or "(not specified)".</summary>
        public string ApiKey { get; set; }
        public DateTimeOffset RequestDate { get; set; }
        public string RequestUrl { get; set; }
        public string RequestMethod { get; set; }
        public string RequestIpAddress { get; set; }
        public int ResponseStatusCode { get; set; }
        public byte[] RequestBody { get; set; }
        /// <summary>The bytes written to the response, or null when the handler asked not to log them.</summary>
        public byte[] ResponseBody { get; set; }
    }
}
