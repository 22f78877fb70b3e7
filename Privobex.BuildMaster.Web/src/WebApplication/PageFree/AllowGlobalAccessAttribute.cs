using System;

namespace Privobex.BuildMaster.Web.WebApplication.PageFree
{
    /// <summary>
    /// Marks a page that may also be opened outside of an application (global pipelines, scripts, ...).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class AllowGlobalAccessAttribute : Attribute
    {
    }
}
