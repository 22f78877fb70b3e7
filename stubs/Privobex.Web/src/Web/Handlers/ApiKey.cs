// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Serialization;

namespace Privobex.Web.Handlers
{
    /// <summary>
    /// What an API key allows, stored with the key as persisted-object XML; products derive from it to add their own
    /// permissions.
    /// </summary>
    [SlimSerializable]
    public class ApiKey
    {
        /// <summary>Whether the key may call the native (SOAP and JSON) API.</summary>
        [Persistent]
        public bool AllowNativeApi { get; set; }

        /// <summary>The user whose privileges requests with this key run under; null for the API key user.</summary>
        [Persistent]
        public string ImpersonateUser { get; set; }
    }
}
