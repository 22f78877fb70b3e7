/*
 * Serves CI status badges and redirect links for builds. The request's $-prefixed form and query
 * values pick an application, release and build, and the handler reports on the newest execution
 * of that build's first pipeline stage. After the API key checks, ProcessRequestAsync gets the
 * execution from FindBuildExecutionAsync, then either writes an SVG badge for its state or
 * redirects to a related page. Any $ variables beyond the four location keys filter candidate
 * builds through IsBuildMatchAsync. Badge images are embedded resources, each loaded once on first
 * use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.ApiKeys;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.ExecutionEngine;
using Privobex.Web;
using Privobex.Web.PageFree;
using Privobex.Web.Handlers.Api;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.CIBadge
{
    [RegexUrl("/api/ci-badges", @"(/.*)?")]
    internal sealed class CIBadgeApiHandler : BuildMasterApiKeySecuredHandler
    {
        /// <summary>
        /// Each badge holds the still-gzipped bytes of an embedded SVG, read on first access and
        /// reused by every later request.
        /// </summary>
        private static readonly Lazy<byte[]> PendingBadge = new Lazy<byte[]>(() => ReadBadge("Pending"));
        private static readonly Lazy<byte[]> ExecutingBadge = new Lazy<byte[]>(() => ReadBadge("Executing"));
        private static readonly Lazy<byte[]> ErrorBadge = new Lazy<byte[]>(() => ReadBadge("Error"));
        private static readonly Lazy<byte[]> NormalBadge = new Lazy<byte[]>(() => ReadBadge("Normal"));
        private static readonly Lazy<byte[]> WarningBadge = new Lazy<byte[]>(() => ReadBadge("Warning"));
        private static readonly Lazy<byte[]> UnknownBadge = new Lazy<byte[]>(() => ReadBadge("Unknown"));

        protected override async Task ProcessRequestAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey)
        {
            output.SkipLoggingResponse = true;

            // The three 403 checks go in order: no key text, then an unknown key, then a key
            // without the CI badge permission, so the message names the first condition that
            // fails.
            if (string.IsNullOrEmpty(apiKey.KeyText))
                throw new HttpException(403, "An API key is required to view CI badges.");
            if (apiKey.Key == null)
                throw new HttpException(403, "The specified API key was not found in the system.");
            if (!((ApiKey)apiKey.Key).AllowCIBadgeApi)
                throw new HttpException(403, "The specified API key does not allow access to the CI badge API.");

            HandleUserImpersonation(context, apiKey.Key);

            // For example, /api/ci-badges/Image/ yields "Image", which selects the image endpoint
            // because the comparison ignores case.
            var endpoint = context.Request.Url.AbsolutePath.Substring("/api/ci-badges".Length).Trim('/');

            EnsureMethod(context, "GET", "POST");

            // The execution lookup runs before the endpoint is checked. A null result means no
            // matching execution, which the image endpoint renders as the unknown badge and the
            // link endpoint rejects with 400.
            var execution = await FindBuildExecutionAsync(context);
            if (string.Equals(endpoint, "image", StringComparison.OrdinalIgnoreCase))
                await WriteImageResponseAsync(context, output, execution);
            else if (string.Equals(endpoint, "link", StringComparison.OrdinalIgnoreCase))
                WriteLinkResponse(context, execution);
            else
                throw new HttpException(400, "Invalid endpoint.");
        }

        /// <summary>
        /// Returns null as soon as any step finds nothing: an unresolved application, no builds, no
        /// build matching the extra variables, a pipeline with no stages, or no executions of the
        /// first stage.
        /// </summary>
        private static async Task<Data.Tables.PipelineStageTargetExecutions_Extended> FindBuildExecutionAsync(HttpContext context)
        {
            var form = GetCIVariablesFromNameValueCollections(context.Request.Form, context.Request.QueryString);
            using (var db = new Data.DB.Context())
            {
                int? appId = null;
                // $ApplicationId takes precedence over $ApplicationName when both are sent. With
                // neither, appId stays null and is passed as null to the privilege check and the
                // build queries.
                if (form.TryGetValue("$ApplicationId", out string appIdText))
                {
                    appId = AH.ParseInt(appIdText);
                    if (appId == null)
                        return null;
                }
                else if (form.TryGetValue("$ApplicationName", out string appName))
                {
                    appId = ApplicationCache.GetApplication(appName)?.Application_Id;
                    if (appId == null)
                        return null;
                }

                // Builds_View is checked against the resolved application, or with no application
                // when none was given.
                WebUserContext.ValidatePrivileges(Privobex.Security.BuildMasterSecuredTask.Builds_View, null, appId, null, null);

                // A release number is read only once an application is known, and a build number
                // only once a release number is, so each value narrows the one before it.
                string releaseNumber = null;
                if (appId != null)
                    form.TryGetValue("$ReleaseNumber", out releaseNumber);

                string buildNumber = null;
                if (releaseNumber != null)
                    form.TryGetValue("$BuildNumber", out buildNumber);

                Data.Tables.Builds_Slim[] builds;
                if (buildNumber != null)
                {
                    var build = await db.Builds_GetBuildSlimAsync(appId, releaseNumber, buildNumber);
                    builds = build == null ? new Data.Tables.Builds_Slim[0] : new[] { build };
                }
                else
                {
                    builds = (await db.Builds_GetBuildsSlimAsync(applicationId: appId, releaseNumber: releaseNumber)).ToArray();
                }

                if (builds.Length == 0)
                    return null;

                // The location keys are removed so that only the remaining $ variables act as
                // filters below.
                form.Remove("$ApplicationId");
                form.Remove("$ApplicationName");
                form.Remove("$ReleaseNumber");
                form.Remove("$BuildNumber");

                Data.Tables.Builds_Slim selectedBuild = null;
                if (form.Count > 0)
                {
                    // Newest builds are tried first, so the first match is the latest build whose
                    // variables all agree.
                    foreach (var b in builds.OrderByDescending(b => b.CreatedOn_Date))
                    {
                        if (await IsBuildMatchAsync(b, form))
                        {
                            selectedBuild = b;
                            break;
                        }
                    }
                }
                else
                {
                    // With no filters, the build with the latest CreatedOn_Date wins. On a tie the
                    // comparison is false and the later array element is kept.
                    selectedBuild = builds.Aggregate((b1, b2) => b1.CreatedOn_Date > b2.CreatedOn_Date ? b1 : b2);
                }

                if (selectedBuild == null)
                    return null;

                var pipeline = PipelineCache.GetPipeline(selectedBuild.Application_Id, selectedBuild.Pipeline_Name);
                // Only the first stage of the build's pipeline is reported on.
                var firstStageName = pipeline.Pipeline.Stages.FirstOrDefault()?.Name;
                if (firstStageName == null)
                    return null;

                var executions = await db.Builds_GetStageTargetExecutionsAsync(null, null, null, selectedBuild.Build_Id, firstStageName);

                if (executions.Count == 0)
                    return null;

                // The highest Execution_Id is taken as the latest run; for example, ids 40 and 57
                // give 57.
                return executions.Aggregate((e1, e2) => e1.Execution_Id > e2.Execution_Id ? e1 : e2);
            }
        }

        /// <summary>
        /// Returns true only if every variable equals, ignoring case, the value evaluated for this
        /// build. An empty dictionary always matches.
        /// </summary>
        private static async Task<bool> IsBuildMatchAsync(Data.Tables.Builds_Slim build, Dictionary<string, string> variables)
        {
            var context = new BuildMasterVariableEvaluationContext(
                new Privobex.BuildMaster.Extensibility.SimpleBuildMasterContext(
                    environmentId: null,
                    applicationId: build.Application_Id,
                    serverId: null,
                    executionId: null,
                    releaseId: build.Release_Id,
                    buildId: build.Build_Id),
                null
                );

            foreach (var v in variables)
            {
                var name = RuntimeVariableName.Parse(v.Key);
                // A name with no variable value is tried as a function with no arguments. If both
                // give null, the empty string is compared instead, so $Foo= matches a build where
                // Foo is undefined.
                var value = context.TryGetVariableValue(name) ?? await context.TryEvaluateFunctionAsync(name, new RuntimeValue[0]);
                if (!string.Equals(v.Value, value?.AsString() ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            return true;
        }

        private static async Task WriteImageResponseAsync(HttpContext context, LoggedResponseStream output, Data.Tables.PipelineStageTargetExecutions_Extended execution)
        {
            context.Response.ContentType = "image/svg+xml";

            byte[] data;
            // Run state is checked before status, so a pending or executing execution gets that
            // badge whatever its status code.
            if (execution == null)
                data = UnknownBadge.Value;
            else if (execution.ExecutionRunState_Code == Data.Domains.ExecutionRunState.Pending)
                data = PendingBadge.Value;
            else if (execution.ExecutionRunState_Code == Data.Domains.ExecutionRunState.Executing)
                data = ExecutingBadge.Value;
            else if (execution.ExecutionStatus_Code == Data.Domains.ExecutionStatus.Normal)
                data = NormalBadge.Value;
            else if (execution.ExecutionStatus_Code == Data.Domains.ExecutionStatus.Warning)
                data = WarningBadge.Value;
            else if (execution.ExecutionStatus_Code == Data.Domains.ExecutionStatus.Error)
                data = ErrorBadge.Value;
            else
                data = UnknownBadge.Value;

            // Badge bytes are stored gzipped. A client that accepts compression gets them as-is
            // with a gzip Content-Encoding header, and other clients get them decompressed while
            // streaming.
            if (context.CompressionSupported())
            {
                context.Response.AppendHeader("Content-Encoding", "gzip");
                await context.Response.OutputStream.WriteAsync(data, 0, data.Length);
            }
            else
            {
                using (var stream = new GZipStream(new MemoryStream(data, writable: false), CompressionMode.Decompress))
                {
                    await stream.CopyToAsync(context.Response.OutputStream, 8192);
                }
            }
        }

        private static void WriteLinkResponse(HttpContext context, Data.Tables.PipelineStageTargetExecutions_Extended execution)
        {
            if (execution == null)
                throw new HttpException(400, "no matching build found");

            // The page parameter picks the redirect target among build, release, application and
            // execution, ignoring case, with build as the fallback. Any other value gives a 400.
            var linkPage = AH.CoalesceString(context.Request["page"], "build");
            string url;
            if (string.Equals(linkPage, "build", StringComparison.OrdinalIgnoreCase))
                url = Pages.Applications.Builds.BuildOverviewPage.BuildUrl(execution);
            else if (string.Equals(linkPage, "release", StringComparison.OrdinalIgnoreCase))
                url = ReleaseOverviewPage.BuildUrl(execution.Application_Id, execution.Release_Id.Value);
            else if (string.Equals(linkPage, "application", StringComparison.OrdinalIgnoreCase))
                url = ApplicationOverviewPage.BuildUrl(execution.Application_Id);
            else if (string.Equals(linkPage, "execution", StringComparison.OrdinalIgnoreCase))
                url = ExecutionDetailsPage.BuildUrl(execution.Execution_Id);
            else
                throw new HttpException(400, "invalid value for \"page\" parameter");

            // A 303 See Other response sends the client to the target page with a GET.
            context.Response.StatusCode = 303;
            context.Response.RedirectLocation = url;
        }

        private static byte[] ReadBadge(string name)
        {
            // Resource names are this class's namespace plus the badge name and .svg.gz, for
            // example ...CIBadge.Normal.svg.gz.
            using (var stream = typeof(CIBadgeApiHandler).Assembly.GetManifestResourceStream(typeof(CIBadgeApiHandler).Namespace + "." + name + ".svg.gz"))
            {
                var buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        /// <summary>
        /// Collects every key starting with $ into a case-insensitive dictionary. A later
        /// collection overwrites an earlier one, so the query string wins over the form when both
        /// carry a key. Among repeated values of one key, the last is kept.
        /// </summary>
        internal static Dictionary<string, string> GetCIVariablesFromNameValueCollections(params System.Collections.Specialized.NameValueCollection[] collections)
        {
            var ciVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var collection in collections)
            {
                foreach (string key in collection.Keys)
                {
                    if (key.StartsWith("$"))
                    {
                        foreach (var val in collection.GetValues(key))
                            ciVars[key] = val;
                    }
                }
            }

            return ciVars;
        }
    }
}
