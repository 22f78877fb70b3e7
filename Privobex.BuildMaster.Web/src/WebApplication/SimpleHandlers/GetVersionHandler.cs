/*
 * Answers a plain-text request with the release number or the build number of an application's
 * active build that is currently in the environment named Production. The query value selects
 * which of the two is written. Input is checked first: an applicationId that parses to zero, or a
 * query other than release or build, throws.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using ISDB = Privobex.BuildMaster.Data.StoredProcs;
using Util = Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    [AlternateUrl("/_T/Version.ashx", RedirectType = RedirectType.Alternate)]
    [CanonicalUrl("/get-version")]
    internal sealed class GetVersionHandler : SimpleHandler
    {
        protected override void ProcessRequest(HttpContext context)
        {
            var applicationId = Util.Int.ParseZ(context.Request.QueryString["applicationId"]);
            if (applicationId == 0)
                throw new ArgumentNullException("applicationId");

            var query = context.Request.QueryString["query"];
            if (query != "release" && query != "build")
                throw new ArgumentOutOfRangeException("query");

            // With several active builds in Production the first one returned is used; with none,
            // both branches are skipped and the response body stays empty.
            var builds = ISDB.Builds_GetBuilds(applicationId, null, BuildStatus.Active, null).Execute();
            var productionBuild = builds.FirstOrDefault(b => b.Current_Environment_Name == "Production");
            if (productionBuild != null && query == "release")
            {
                context.Response.Write(productionBuild.Release_Number);
                return;
            }
            if (productionBuild != null && query == "build")
            {
                context.Response.Write(productionBuild.Build_Number);
                return;
            }
        }
    }
}
