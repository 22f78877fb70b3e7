/*
 * Declares a handler at a canonical URL whose query string binds an application id, a release id
 * and an optional deployable id. Its ProcessRequest override has an empty body.
 */
using System;
using System.Web;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Handlers
{
    [CanonicalUrl("/databases/build-inedosql")]
    internal sealed class DownloadChangeScripterHandler : SimpleHandler
    {
        [IdQueryStringArgument]
        public ApplicationId ApplicationId { get; set; }
        [QueryStringArgument]
        public int? ReleaseId { get; set; }
        /// <summary>
        /// Marked optional, so a request without deployableId still binds, leaving the property
        /// null.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? DeployableId { get; set; }

        protected override void ProcessRequest(HttpContext context)
        {
        }
    }
}
