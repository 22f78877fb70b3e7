using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Privobex.BuildMaster.Windows.ServiceApplication
{
    /// <summary>
    /// The integrated web server: an <see cref="HttpListener"/> on the configured prefixes handing each
    /// request to System.Web for the web application in WebAppPath. Arguments --prefixes=a;b and
    /// --webAppPath=dir stand in for the IntegratedWebServer settings.
    /// </summary>
    public static class IntegratedWebServer
    {
        public static int Run(string[] args)
        {
            var prefixes = IntegratedWebServerConfig.Prefixes;
            var webAppPath = IntegratedWebServerConfig.WebAppPath;
            foreach (var arg in args)
            {
                if (arg.StartsWith("--prefixes=", StringComparison.OrdinalIgnoreCase))
                    prefixes = arg.Substring("--prefixes=".Length).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                else if (arg.StartsWith("--webAppPath=", StringComparison.OrdinalIgnoreCase))
                    webAppPath = arg.Substring("--webAppPath=".Length);
            }

            if (prefixes == null || prefixes.Length == 0 || string.IsNullOrEmpty(webAppPath))
            {
                Console.Error.WriteLine("Usage: --prefixes=http://127.0.0.1:8080/ --webAppPath=<web root> (or IntegratedWebServer.Prefixes and .WebAppPath in appSettings)");
                return 2;
            }

            webAppPath = Path.GetFullPath(webAppPath);

            // The web application's domain loads the bridge from its own bin folder.
            var bin = Path.Combine(webAppPath, "bin");
            Directory.CreateDirectory(bin);
            var self = typeof(IntegratedWebServer).Assembly.Location;
            var target = Path.Combine(bin, Path.GetFileName(self));
            if (!File.Exists(target) || File.GetLastWriteTimeUtc(target) != File.GetLastWriteTimeUtc(self))
                File.Copy(self, target, true);

            Console.WriteLine("Serving " + webAppPath + " on " + string.Join(" ", prefixes));
            while (true)
            {
                var bridge = (WebAppBridge)ApplicationHost.CreateApplicationHost(typeof(WebAppBridge), "/", webAppPath);
                bridge.Start(prefixes);

                // System.Web unloads the application's domain when its bin or web.config changes; start it again.
                try
                {
                    while (bridge.IsRunning())
                        Thread.Sleep(500);
                }
                catch (AppDomainUnloadedException)
                {
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Lives in the web application's domain: listens and passes each request to <see cref="HttpRuntime"/>.
    /// </summary>
    public sealed class WebAppBridge : MarshalByRefObject
    {
        private HttpListener listener;

        public override object InitializeLifetimeService() => null;

        public void Start(string[] prefixes)
        {
            this.listener = new HttpListener();
            foreach (var prefix in prefixes)
                this.listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            this.listener.Start();
            AppDomain.CurrentDomain.DomainUnload += (s, e) => this.listener.Stop();

            new Thread(this.Listen) { IsBackground = true }.Start();
        }

        public bool IsRunning() => this.listener.IsListening;

        private void Listen()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception) when (!this.listener.IsListening)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context, HttpRuntime.AppDomainAppVirtualPath, HttpRuntime.AppDomainAppPath));
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                        try
                        {
                            context.Response.StatusCode = 500;
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }
        }
    }
}
