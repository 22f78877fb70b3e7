/*
 * Registers the calling machine as an active agent server. The agent type, port and an optional
 * server name come from the query string, and the host comes from the request's client address.
 * Each check that fails writes a plain-text message with its HTTP status through WriteError and
 * returns early, so nothing is saved. A duplicate name gets a numbered suffix before the record is
 * created.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Agents.LegacyTcp;
using Privobex.BuildMaster.Extensibility.Agents.Soap;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers;

[CanonicalUrl("/_h/register-server")]
internal sealed class RegisterServerHandler : SimpleHandler
{
    protected override void ProcessRequest(HttpContext context)
    {
        // This is set first so that success and error messages are both sent as plain text.
        context.Response.ContentType = "text/plain";

        if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Servers_AddServers))
        {
            WriteError(context, HttpStatusCode.Forbidden, "You do not have the privileges required to add a server.");
            return;
        }

        var agentType = context.Request.QueryString["agentType"];
        if (string.IsNullOrEmpty(agentType))
        {
            WriteError(context, HttpStatusCode.BadRequest, "Missing required agentType query string argument.");
            return;
        }
        // Only "tcp" or "iis" is accepted, in any letter case. Later, tcp selects the legacy TCP
        // agent and iis selects the SOAP agent.
        if (!string.Equals(agentType, "tcp", StringComparison.OrdinalIgnoreCase) && !string.Equals(agentType, "iis", StringComparison.OrdinalIgnoreCase))
        {
            WriteError(context, HttpStatusCode.BadRequest, "Argument agentType must be either tcp or iis.");
            return;
        }

        var portStr = context.Request.QueryString["port"];
        if (string.IsNullOrEmpty(portStr))
        {
            WriteError(context, HttpStatusCode.BadRequest, "Missing required port query string argument.");
            return;
        }
        // The port must parse and lie in 1–65535, so "0", "70000" or "abc" are all rejected.
        if (!int.TryParse(portStr, out var port) || port < 1 || port > 65535)
        {
            WriteError(context, HttpStatusCode.BadRequest, "Invalid port number.");
            return;
        }

        // The agent always points at the address the request came from, never at a query value.
        // That address is also the server name when none is given, and any name is cut to 50
        // characters.
        var hostName = context.Request.UserHostAddress!;
        var serverName = context.Request.QueryString["serverName"] ?? hostName;
        if (serverName.Length > 50)
            serverName = serverName.Substring(0, 50);

        // The duplicate check compares names without regard to letter case, against the list
        // fetched with IncludeInactive_Indicator set to No.
        var servers = DB.Servers_GetServers(IncludeInactive_Indicator: YNIndicator.No).ToList();
        if (servers.Any(s => string.Equals(s.Server_Name, serverName, StringComparison.OrdinalIgnoreCase)))
        {
            // Cutting to 45 characters leaves room for a " (n)" suffix of up to two digits within
            // 50 characters.
            if (serverName.Length > 45)
                serverName = serverName.Substring(0, 45);

            // The pattern matches names like "web01 (3)", built from the trimmed base name, and
            // captures only the number.
            var nameRegex = new Regex("^" + Regex.Escape(serverName) + " \\((?<1>[0-9]+)\\)$", RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
            // The seeded 1 makes the first duplicate "(2)". For example, if "web01" and "web01
            // (2)" exist, Max(2, 1) + 1 = 3, giving "web01 (3)".
            int nextNumber = servers
                .Select(s => nameRegex.Match(s.Server_Name))
                .Where(m => m.Success)
                .Select(m => int.Parse(m.Groups[1].Value))
                .Concat(new[] { 1 })
                .Max() + 1;

            serverName = serverName + " (" + nextNumber + ")";
        }

        Privobex.BuildMaster.Extensibility.Agents.BuildMasterAgent agent;
        if (string.Equals(agentType, "tcp", StringComparison.OrdinalIgnoreCase))
            agent = new LegacyTcpAgent() { HostName = hostName, PortNumber = port };
        else
            agent = new SoapAgent() { HostName = hostName, PortNumber = port };

        // Any failure while saving is reported as a 500 whose body is the exception message.
        try
        {
            DB.Servers_CreateOrUpdateServer(
                Server_Id: null,
                Server_Name: serverName,
                Agent_Configuration: agent.SerializeToPersistedObjectXml(),
                Active_Indicator: YNIndicator.Yes
            );
            context.Response.Write("Successfully registered server as " + serverName);
        }
        catch (Exception ex)
        {
            WriteError(context, HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    /// Sets the status and writes the message. Callers return right after, so nothing else is
    /// written.
    /// </summary>
    private static void WriteError(HttpContext context, HttpStatusCode statusCode, string message)
    {
        context.Response.StatusCode = (int)statusCode;
        context.Response.Write(message);
    }
}
