// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.CIServers;

/// <summary>A build of a CI server project.</summary>
public sealed class CIBuildInfo
{
    public CIBuildInfo(string id, string scope, string number, string webUrl, string status, DateTime createdDate)
    {
        this.Id = id ?? throw new ArgumentNullException(nameof(id));
        this.Scope = scope;
        this.Number = number;
        this.Url = webUrl;
        this.Status = status;
        this.Date = createdDate;
    }

    public string Id { get; }
    public string Scope { get; }
    public string Number { get; }
    public string Url { get; }
    public string Status { get; }
    public DateTime Date { get; }
}
