using System;
using Privobex.Web.PageFree;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Used with the API framework to set the URL for a method using the URL path instead of the query string.
    /// Can speed up development where 3rd party end users are consuming APIs.
    /// Apply multiple times to override the defaults and establish additional URLs for the API call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ApiUrlAttribute : Attribute
    {
        /// <summary>
        /// Either part can be left unset. AllowedMethods then keeps the default value of the enum,
        /// and UrlPart stays null.
        /// </summary>
        public ApiUrlAttribute(string urlPart)
        {
            UrlPart = urlPart;
        }
        public ApiUrlAttribute(string urlPart, ApiHttpMethod methods)
        {
            UrlPart = urlPart;
            AllowedMethods = methods;
        }
        public ApiUrlAttribute(ApiHttpMethod methods)
        {
            AllowedMethods = methods;
        }

        public string UrlPart { get; private set; }
        public ApiHttpMethod AllowedMethods { get; private set; }
    }
}
