/*
 * Turns a request that names a release number, and optionally a build number, into a redirect to
 * the same path. The numbers are replaced by a `releaseId` or `buildId` looked up for the
 * application given to the constructor. Viewing builds in that application is required.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.HttpArgs;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.PageFree
{
    [SecuredTaskRequired(BuildMasterSecuredTask.BuildsView)]
    internal sealed class ReleaseNumberRedirectHandler : SimpleAsyncHandler, ISecuredByApplication
    {
        /// <summary>
        /// Set once by the constructor. It scopes the security check and both lookups.
        /// </summary>
        public int? ApplicationId { get; }

        [QueryStringArgument]
        public string ReleaseNumber { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string BuildNumber { get; set; }

        public ReleaseNumberRedirectHandler(int? applicationId)
        {
            this.ApplicationId = applicationId;
        }

        protected override async Task ProcessRequestAsync(HttpContext context)
        {
            // The request's query collection is read-only, so it is copied before keys are removed
            // or added.
            var query = new NameValueCollection(context.Request.QueryString);
            query.Remove("releaseNumber");
            query.Remove("buildNumber");

            // If the caller already passed an id, nothing is looked up; the redirect only drops
            // the two number parameters.
            if (string.IsNullOrEmpty(query["releaseId"]) && string.IsNullOrEmpty(query["buildId"]))
            {
                if (!string.IsNullOrEmpty(this.BuildNumber))
                {
                    var build = await new DB.Context(false).Builds_GetBuildSlimAsync(this.ApplicationId, this.ReleaseNumber, this.BuildNumber);
                    // If no build matches, the raw build number is kept as `buildId`. For example,
                    // build "7" that is not found gives `buildId=7`.
                    query["buildId"] = build?.Build_Id.ToString() ?? this.BuildNumber;
                }
                else
                {
                    var release = await new DB.Context(false).Releases_GetReleaseSlimAsync(this.ApplicationId, this.ReleaseNumber);
                    // Same fallback as for builds: an unknown release keeps its number as
                    // `releaseId`.
                    query["releaseId"] = release?.Release_Id.ToString() ?? this.ReleaseNumber;
                }
            }

            context.Response.Redirect(context.Request.Url.AbsolutePath + EncodeQueryString(query));
        }

        /// <summary>
        /// Escapes every key and value, and writes a key with several values as repeated pairs. For
        /// example, `releaseId` 12 and `tab` "a b" give "?releaseId=12&amp;tab=a%20b".
        /// </summary>
        private static string EncodeQueryString(NameValueCollection queryString)
        {
            var result = new StringBuilder();
            foreach (string key in queryString)
            {
                foreach (var value in queryString.GetValues(key))
                {
                    result
                        .Append('&')
                        .Append(Uri.EscapeDataString(key))
                        .Append('=')
                        .Append(Uri.EscapeDataString(value));
                }
            }

            // The leading '&' becomes '?'. An empty collection returns an empty string, so the
            // redirect is just the bare path.
            if (result.Length > 0)
                result[0] = '?';

            return result.ToString();
        }
    }
}
