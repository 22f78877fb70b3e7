namespace Privobex.BuildMaster.Extensibility.Credentials;

/// <summary>
/// The name of stored credentials as settings hold it: "Name" for global credentials, or
/// "Application::Name" for credentials of one application.
/// </summary>
public sealed class CredentialName
{
    private readonly string? applicationName;
    private readonly string name;

    private CredentialName(string? applicationName, string name)
    {
        this.applicationName = applicationName;
        this.name = name;
    }

    public string FullName => this.applicationName == null ? this.name : this.applicationName + "::" + this.name;

    /// <summary>
    /// Null for a missing name, or for one with an empty application or name part.
    /// </summary>
    public static CredentialName? TryParse(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        int index = value!.IndexOf("::", StringComparison.Ordinal);
        if (index < 0)
            return new CredentialName(null, value.Trim());

        var application = value.Substring(0, index).Trim();
        var name = value.Substring(index + 2).Trim();
        if (application.Length == 0 || name.Length == 0 || name.Contains("::"))
            return null;

        return new CredentialName(application, name);
    }

    public override string ToString() => this.FullName;
}
