using System;
using System.ComponentModel;
using System.Web;

namespace Privobex.BuildMaster.Data.Repositories
{
    /// <summary>
    /// Values of the current request.
    /// </summary>
    internal static class RequestContext
    {
        /// <summary>
        /// The named cookie's value converted to <typeparamref name="T"/>; default when there is no request,
        /// no such cookie, or a value that does not convert.
        /// </summary>
        public static T TryGetCookieValue<T>(string name)
        {
            var value = HttpContext.Current?.Request.Cookies[name]?.Value;
            if (string.IsNullOrEmpty(value))
                return default;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex.InnerException is FormatException)
            {
                return default;
            }
        }
    }
}
