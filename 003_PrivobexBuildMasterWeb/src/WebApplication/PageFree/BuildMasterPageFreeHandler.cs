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
    /// below /applications/{id} with the id bound to their ApplicationId argument. Other pages are
    /// matched there by their own URL too; an <see cref="IApplicationHandler"/> gets its application
    /// from that id (at its bare URL, from the applicationId argument).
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
            var handler = base.GetHttpHandler(args) ?? (match.Success ? base.GetHttpHandler(new GetHandlerParams(args.Context, args.RequestType, match.Groups[2].Value, args.PathTranslated)) : null);
            if (handler is IApplicationHandler appHandler)
                appHandler.ApplicationId = match.Success ? int.Parse(match.Groups[1].Value) : AH.ParseInt(args.Context?.Request.QueryString["applicationId"]);
            return handler;
        }
    }
}
