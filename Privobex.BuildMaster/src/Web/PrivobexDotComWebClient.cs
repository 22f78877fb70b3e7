// Stand-in for the client of the maker's site: it refuses every request (no key is fetched or activated).
using System.Collections.Specialized;
using System.Net;

namespace Privobex.BuildMaster.Web;

/// <summary>
/// The client of the maker's site (upgrade offers, licence keys and their activation). That site is
/// not reachable from this server, so every request is refused as an unreachable host would refuse it:
/// no key is requested or activated through it.
/// </summary>
public sealed class PrivobexDotComWebClient : IDisposable
{
    /// <summary>The time a request may take, in milliseconds.</summary>
    public int Timeout { get; set; } = 100000;

    public byte[] DownloadData(string address) => throw Refuse(address);

    public byte[] UploadValues(string address, NameValueCollection data) => throw Refuse(address);

    public void Dispose()
    {
    }

    private static WebException Refuse(string address) => new("The licensing server (" + address + ") can't be reached from this server.", WebExceptionStatus.ConnectFailure);
}
