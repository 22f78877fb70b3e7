/*
 * Sends a templated email when a server reports an error, optionally only for servers in chosen
 * environments. It loads the server together with its environments and throws if the server is
 * unknown. It then applies the Environments filter and opens an agent for the server so that the
 * agent's description can go into the email.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Extensibility;
using Privobex.Serialization;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Extensibility.EventListeners
{
    [DisplayName("Email Notification: Server Error")]
    [Description("Sends an email when a server reports an error state.")]
    [EventListenerProperties(RequiresManageAllPrivileges = false)]
    public sealed class ServerErrorEventListener : EmailEventListenerBase<ServerErrorEvent>
    {
        /// <summary>
        /// Environment names to filter on; null or empty means every server error triggers the
        /// email.
        /// </summary>
        [Persistent]
        [Privobex.Web.CustomEditor(typeof(EnvironmentListPropertyEditor))]
        public string[] Environments { get; set; }

        public override Task EventOccurredAsync(ServerErrorEvent eventDetails)
        {
            var servers = DB.Servers_GetServer(eventDetails.ServerId);
            var server = servers.Servers.FirstOrDefault();
            
            if (server == null)
                throw new InvalidOperationException($"Attempting to run Server Error event listener for server ID {eventDetails.ServerId}, but the server does not exist.");

            // Example: Environments ["Prod"] and a server in "prod" and "Test" give a
            // case-insensitive intersection of {"prod"}, so the email is sent. A server in none of
            // the listed environments returns early without an email.
            if (Environments?.Length > 0)
            {
                var enabledEnvs = servers.Environments_Extended
                    .Select(e => e.Environment_Name)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

                enabledEnvs.IntersectWith(this.Environments);
                if (enabledEnvs.Count == 0)
                    return Task.CompletedTask;
            }

            // The agent is created only to read its description for the AgentUrl value, and it is
            // disposed once the email has been sent.
            using (var agent = BuildMasterAgent.Create(server.Server_Id))
            {
                this.SendEmailFromTemplate($"Error with BuildMaster agent {server.Server_Id}: {server.Server_Name}", new Dictionary<string, string>()
                {
                    { "ServerName", server.Server_Name },
                    { "AgentUrl", agent.GetDescription().ToString() }
                });
            }

            return Task.CompletedTask;
        }
    }
}
