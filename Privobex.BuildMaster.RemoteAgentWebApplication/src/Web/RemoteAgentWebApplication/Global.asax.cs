/*
 * Sets up the agent application at start: logs unhandled errors, can limit requests to a
 * configured list of client IP addresses, queues removal of a leftover lock file and configures
 * extensions. The client filter is built once in Application_Start and kept in a static delegate,
 * which each application instance's Init then attaches to its own BeginRequest.
 */
using Privobex.BuildMaster.Extensibility.Agents;
using System;
using System.IO;
using System.Net;
using System.Web;

namespace Privobex.BuildMaster.Web.RemoteAgentWebApplication
{
    using Diagnostics = Privobex.Diagnostics; // Privobex.BuildMaster.Diagnostics would hide it
    public class Global : System.Web.HttpApplication
    {
        // Application_Start runs on an instance that serves no request; each instance adds the client check in Init.
        private static Action<HttpApplication> addClientCheck;

        public override void Init()
        {
            addClientCheck?.Invoke(this);
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            this.Error += (_sender, _e) => { Diagnostics.Logger.Error(((HttpApplication)_sender).Server.GetLastError().ToString()); };

            var clients = AgentConfig.Clients;
            if (!string.IsNullOrEmpty(clients))
            {
                string[] parts = clients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 0)
                {
                    IPAddress[] ips = new IPAddress[parts.Length];
                    for (int i = 0; i < parts.Length; i++)
                    {
                        ips[i] = IPAddress.Parse(parts[i]);
                    }

                    addClientCheck = app => app.BeginRequest += (_s, _e) =>
                    {
                        var context = HttpContext.Current;
                        var clientAddress = IPAddress.Parse(context.Request.UserHostAddress);
                        // IPAddress equality compares address values, so a match does not depend
                        // on how the address was written; a miss ends the request with 403.
                        if (Array.IndexOf(ips, clientAddress) < 0)
                        {
                            context.Response.StatusCode = 403;
                            context.Response.StatusDescription = "Client is not permitted to use this service.";
                            context.Response.End();
                        }
                    };
                }
            }

            // Clears any bin/locked marker left from before the restart, so the agent does not
            // come up locked.
            AgentTaskQueue.QueueTask(
                () => { File.Delete(Server.MapPath("~/bin/locked")); },
                5, 1000,
                "Delete lock file"
            );

            Extensibility.ExtensionsManager.SetEnvironmentConfiguration(AgentConfig.AgentExtensionsPath, Path.Combine(AgentConfig.BaseWorkingDirectory, "ExtTemp"));
            Extensibility.ExtensionsManager.WaitForInitializationAsync();
        }
    }
}
