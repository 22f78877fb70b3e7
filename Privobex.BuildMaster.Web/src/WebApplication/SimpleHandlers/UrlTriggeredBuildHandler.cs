using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.ScheduledBuilds;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers;

/// <summary>
/// The URL of a URL-triggered build schedule: a request to it creates the schedule's builds, as the
/// scheduled build dispatcher does for a recurring one, with the query string's other values as
/// build variables. The schedule's IP restriction and user name and password (HTTP basic
/// authentication) apply.
/// </summary>
[CanonicalUrl("/trigger-build")]
internal sealed class UrlTriggeredBuildHandler : SimpleHandler
{
    protected override string ResponseContentType => "text/plain";

    public static string BuildUrl(int? scheduleId) => "/trigger-build?scheduleId=" + scheduleId;

    protected override void ProcessRequest(HttpContext context)
    {
        var scheduleId = AH.ParseInt(context.Request.QueryString["scheduleId"]);
        if (scheduleId == null)
        {
            WriteError(context, HttpStatusCode.BadRequest, "Missing required scheduleId query string argument.");
            return;
        }

        var schedule = DB.BuildSchedules_GetBuildSchedule(scheduleId).BuildSchedules_Extended.FirstOrDefault();
        if (schedule == null || schedule.Schedule_Type != BuildScheduleTypes.UrlTriggered)
        {
            WriteError(context, HttpStatusCode.NotFound, "There is no URL-triggered build with that id.");
            return;
        }
        if (!schedule.Active_Indicator)
        {
            WriteError(context, HttpStatusCode.Forbidden, "This URL-triggered build is not active.");
            return;
        }

        if (!string.IsNullOrEmpty(schedule.Url_AllowedIP_CSV)
            && !schedule.Url_AllowedIP_CSV.Split(',').Any(ip => string.Equals(ip.Trim(), context.Request.UserHostAddress, StringComparison.OrdinalIgnoreCase)))
        {
            WriteError(context, HttpStatusCode.Forbidden, "Requests from this address are not allowed.");
            return;
        }

        if (!string.IsNullOrEmpty(schedule.Url_Username_Text) || !string.IsNullOrEmpty(schedule.Url_Password_Text))
        {
            var header = context.Request.Headers["Authorization"];
            string[] credentials = null;
            if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring("Basic ".Length).Trim())).Split(new[] { ':' }, 2);
                }
                catch (FormatException)
                {
                }
            }

            if (credentials == null || credentials.Length != 2
                || credentials[0] != (schedule.Url_Username_Text ?? string.Empty) || credentials[1] != (schedule.Url_Password_Text ?? string.Empty))
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"BuildMaster\"");
                WriteError(context, HttpStatusCode.Unauthorized, "A valid user name and password are required.");
                return;
            }
        }

        var variables = new NameValueCollection();
        foreach (var key in context.Request.QueryString.AllKeys.Where(k => k != null && !string.Equals(k, "scheduleId", StringComparison.OrdinalIgnoreCase)))
            variables[key] = context.Request.QueryString[key];

        ScheduledBuildManager.ExecuteScheduledBuild(schedule.Application_Id.Value, scheduleId.Value, variables);
        context.Response.Write("Build triggered.");
    }

    private static void WriteError(HttpContext context, HttpStatusCode statusCode, string message)
    {
        context.Response.StatusCode = (int)statusCode;
        context.Response.Write(message);
    }
}
