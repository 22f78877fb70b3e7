using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LilGit.Tests;

/// <summary>
/// Serves the repositories under a folder over Git's smart HTTP on 127.0.0.1: an HttpListener
/// hands each request to "git http-backend" (CGI) and relays its answer.
/// </summary>
internal sealed class GitHttpBackendServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string projectRoot;

    public GitHttpBackendServer(string projectRoot)
    {
        this.projectRoot = projectRoot;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        BaseUrl = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(BaseUrl);
        listener.Start();
        _ = Task.Run(AcceptLoopAsync);
    }

    public string BaseUrl { get; }

    public void Dispose() => listener.Close();

    private async Task AcceptLoopAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }

            _ = Task.Run(() => HandleAsync(context));
        }
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        try
        {
            var start = new ProcessStartInfo("git", "http-backend")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["GIT_PROJECT_ROOT"] = projectRoot;
            start.Environment["GIT_HTTP_EXPORT_ALL"] = "1";
            start.Environment["PATH_INFO"] = Uri.UnescapeDataString(request.Url!.AbsolutePath);
            start.Environment["REQUEST_METHOD"] = request.HttpMethod;
            start.Environment["QUERY_STRING"] = request.Url.Query.TrimStart('?');
            start.Environment["CONTENT_TYPE"] = request.ContentType ?? "";
            start.Environment["REMOTE_ADDR"] = "127.0.0.1";
            if (request.ContentLength64 >= 0)
                start.Environment["CONTENT_LENGTH"] = request.ContentLength64.ToString();
            if (request.Headers["Git-Protocol"] is { } protocol)
                start.Environment["GIT_PROTOCOL"] = protocol;

            using var git = Process.Start(start)!;
            var stderr = git.StandardError.ReadToEndAsync();
            await request.InputStream.CopyToAsync(git.StandardInput.BaseStream);
            git.StandardInput.Close();

            // The CGI answer: header lines, an empty line, then the body.
            var output = git.StandardOutput.BaseStream;
            var header = new StringBuilder();
            int b;
            while ((b = output.ReadByte()) >= 0)
            {
                header.Append((char)b);
                if (header.Length >= 4 && header.ToString(header.Length - 4, 4) == "\r\n\r\n")
                    break;
            }

            foreach (var line in header.ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
            {
                var (name, value) = (line[..line.IndexOf(':')], line[(line.IndexOf(':') + 1)..].Trim());
                if (name.Equals("Status", StringComparison.OrdinalIgnoreCase))
                    response.StatusCode = int.Parse(value.Split(' ')[0]);
                else if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    response.ContentType = value;
                else
                    response.Headers[name] = value;
            }

            await output.CopyToAsync(response.OutputStream);
            await git.WaitForExitAsync();
            await stderr;
        }
        catch (Exception)
        {
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
        }
    }
}
