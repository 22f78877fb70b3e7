using System;

namespace Privobex.BuildMaster.Web.WebApplication.Security
{
    /// <summary>
    /// Specifies that a page should skip the extra authentication step
    /// when using Windows authentication
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited=false, AllowMultiple=false)]
    public sealed class SkipIntegratedAuthenticationAttribute : Attribute
    {
    }
}
