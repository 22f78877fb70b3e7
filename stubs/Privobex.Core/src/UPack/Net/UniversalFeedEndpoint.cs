// Replacement for the maker's core library: only the members this product calls.
using System.Net;
using System.Security;

namespace Privobex.UPack.Net;

/// <summary>The URL of a universal package feed's API and how to sign in to it.</summary>
public sealed class UniversalFeedEndpoint
{
    public UniversalFeedEndpoint(string uri) : this(new Uri(uri ?? throw new ArgumentNullException(nameof(uri))))
    {
    }

    public UniversalFeedEndpoint(Uri uri) : this(uri, false)
    {
    }

    public UniversalFeedEndpoint(Uri uri, bool useDefaultCredentials)
    {
        this.Uri = Normalize(uri);
        this.UseDefaultCredentials = useDefaultCredentials;
    }

    public UniversalFeedEndpoint(Uri uri, string userName, SecureString password)
        : this(uri, userName, AH.Unprotect(password))
    {
    }

    public UniversalFeedEndpoint(Uri uri, string userName, string password)
    {
        this.Uri = Normalize(uri);
        this.UserName = userName;
        this.Password = password;
    }

    public Uri Uri { get; }
    public string UserName { get; }
    internal string Password { get; }
    public bool UseDefaultCredentials { get; }

    internal ICredentials GetCredentials()
    {
        if (this.UseDefaultCredentials)
            return CredentialCache.DefaultCredentials;
        if (!string.IsNullOrEmpty(this.UserName))
            return new NetworkCredential(this.UserName, this.Password ?? string.Empty);
        return null;
    }

    internal string GetBasicAuthorization()
    {
        if (string.IsNullOrEmpty(this.UserName))
            return null;
        return "Basic " + Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes(this.UserName + ":" + (this.Password ?? string.Empty)));
    }

    private static Uri Normalize(Uri uri)
    {
        if (uri == null)
            throw new ArgumentNullException(nameof(uri));
        var s = uri.ToString();
        return s.EndsWith("/", StringComparison.Ordinal) ? uri : new Uri(s + "/");
    }

    public override string ToString() => this.Uri.ToString();
}
