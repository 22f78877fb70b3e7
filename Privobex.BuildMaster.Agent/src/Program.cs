/*
 * Sets the application name and version, builds a generic host that supplies HTTP client factories
 * and the agent service, then hands control to the hosted agent process. That process gets a
 * callback which configures the SDK with the container's client factory, points the extensions
 * manager at the agent's extension and cache paths, and waits for extensions to be ready. Main
 * returns the result of that run as the exit code.
 */
using System.Net.Http;
using System.Reflection;
using Privobex.Agents;
using Privobex.Agents.Hosting;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Privobex.BuildMaster.Agent;

public static class Program
{
    public static int Main(string[] args)
    {
        PrivobexLib.ApplicationName = "BuildMaster";
        // Read from the entry assembly's metadata.
        PrivobexLib.ApplicationVersion = typeof(Program).Assembly.GetName().Version;

        var builder = new HostBuilder();

        builder.ConfigureServices((_, services) =>
        {
            services.AddHttpClient();
            services.AddTransient<AgentService>();
            services.AddHttpClient("no-cert-check", _ => { }).ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
            });
        });
        // Hides the host's own startup and shutdown status lines on the console.
        builder.UseConsoleLifetime(o => o.SuppressStatusMessages = true);

        var host = builder.Build();
        // Resolving through the container gives the constructor the IHttpClientFactory that
        // AddHttpClient registered.
        var service = host.Services.GetRequiredService<AgentService>();
        return service.Run(args);
    }

    private sealed class AgentService
    {
        private readonly IHttpClientFactory httpClientFactory;

        public AgentService(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// InitializeAgent is passed as a callback, not called here.
        /// </summary>
        public int Run(string[] args) => HostedAgentProcess.Run(args, InitializeAgent);

        private void InitializeAgent()
        {
            BuildMasterSdkConfig.Initialize(this.httpClientFactory);
            // The paths are set before the wait, so initialization runs with these locations.
            ExtensionsManager.SetEnvironmentConfiguration(HostedAgentProcess.ExtensionsPath, HostedAgentProcess.ExtensionCachePath);
            ExtensionsManager.WaitForInitialization();
        }
    }
}
