// The first commit held this file in 003; it is the maker's Privobex.Web library namespace, moved here so 001 and 003 share one copy.
using System;
using Privobex.Web.HttpArgs;

namespace Privobex.Web.DP
{
    #region Standard API Results

    #region Interfaces

    public interface IDpServerValidator
    {
        DpServerValidationResults Validate(string propertyName, object propertyValue, object data);
    }

    /// <summary>
    /// Client-side and server-side validation settings for a bound property.
    /// </summary>
    public interface IDpValidator
    {
        Type ServerValidatorType { get; set; }
        bool Required { get; set; }
        int MaximumLength { get; set; }
        string Pattern { get; set; }
        string DefaultText { get; set; }
    }

    #endregion

    /// <summary>
    /// All is zero, so a flag test such as (value &amp; All) == All is always true.
    /// </summary>
    [Flags]
    public enum ApiHttpMethod
    {
        All = 0,
        Delete = 1,
        Get = 2,
        Head = 4,
        Options = 8,
        Post = 16,
        Put = 32,
        Trace = 64
    }

    #endregion
}
