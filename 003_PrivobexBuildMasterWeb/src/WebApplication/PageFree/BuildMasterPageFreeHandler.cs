using System;
using System.Reflection;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.PageFree
{
    /// <summary>
    /// Routes requests to the pages and handlers of the web assembly by their URL attributes;
    /// application-scope pages ([ApplicationCanonicalUrl], [ApplicationRegexUrl]) are matched
    /// below /applications/{id} with the id bound to their ApplicationId argument.
    /// </summary>
    internal sealed class BuildMasterPageFreeHandler : PageFreeHandler
    {
        public BuildMasterPageFreeHandler(Assembly assembly)
            : base(assembly)
        {
        }
    }
}
