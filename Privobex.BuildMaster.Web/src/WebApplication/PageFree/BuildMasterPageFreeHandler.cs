using System;
using System.Reflection;
using System.Web;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.PageFree
{
    /// <summary>
    /// Routes requests to the pages and handlers of the web assembly by their URL attributes;
    /// application-scope pages ([ApplicationCanonicalUrl], [ApplicationRegexUrl]) are matched
    /// below /applications/{id} with the id bound to their ApplicationId argument. An
    /// <see cref="IApplicationHandler"/> is served there at its own URL (ahead of such a page) and
    /// gets that id as its ApplicationId; at its bare URL, the applicationId argument.
    /// </summary>
    internal sealed class BuildMasterPageFreeHandler : PageFreeHandler
    {
        public BuildMasterPageFreeHandler(Assembly assembly)
            : base(assembly)
        {
        }

        public override IHttpHandler GetHttpHandler(GetHandlerParams args)
        {
            var match = BuildMasterHttpModule.ApplicationIdRegex.Match(args.Url ?? string.Empty);
            var inApplication = match.Success && typeof(IApplicationHandler).IsAssignableFrom(this.GetPageType(match.Groups[2].Value));
            var handler = base.GetHttpHandler(inApplication ? new GetHandlerParams(args.Context, args.RequestType, match.Groups[2].Value, args.PathTranslated) : args);
            if (handler is IApplicationHandler appHandler)
                appHandler.ApplicationId = inApplication ? int.Parse(match.Groups[1].Value) : AH.ParseInt(args.Context?.Request.QueryString["applicationId"]);
            return handler;
        }
    }
}
