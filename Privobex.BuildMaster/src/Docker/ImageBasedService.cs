/*
 * Lists the container-image build services available for jobs by combining services stored in the
 * database with a fixed set of built-in .NET, Maven, Python and Node images. A stored service
 * hides any built-in service with the same name, ignoring case. Callers can filter the list by
 * required capabilities, look up a single service by name, and convert capability codes to and
 * from their display labels.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Docker;

public sealed record ImageBasedService(
    string Name,
    string RepositoryName,
    string? TagFilter = null,
    string? CredentialName = null,
    int? Id = null,
    string? capabilities = null
)
{
    /// <summary>
    /// Matches only when the repository name has a slash followed by at least one more character,
    /// so a bare name such as "maven" or "python" gives no match.
    /// </summary>
    private static readonly Regex HostNameRegex = new Regex(@"^(?<1>[^/]+)/[^/]", RegexOptions.Compiled | RegexOptions.ExplicitCapture);

    private static readonly ImageBasedService[] DotNetServices  =[
        new(".NET 8", RepositoryName: "mcr.microsoft.com/dotnet/sdk", TagFilter: "8.0", capabilities: "dotnet"),
        new(".NET 6", RepositoryName: "mcr.microsoft.com/dotnet/sdk", TagFilter: "6.0", capabilities: "dotnet"),
    ];

    private static readonly ImageBasedService[] MavenServices = [
        new("Maven 3.9", RepositoryName: "maven", TagFilter: "3.9", capabilities: "maven"),
        new("Maven 3.8", RepositoryName: "maven", TagFilter: "3.8", capabilities: "maven"),
    ];

    private static readonly ImageBasedService[] PythonServices = [
        new("Python 3", RepositoryName: "python", TagFilter: "3", capabilities: "pypi"),
        new("Python 2", RepositoryName: "python", TagFilter: "2", capabilities: "pypi"),
    ];

    private static readonly ImageBasedService[] NodeServices = [
        new("Node 22", RepositoryName: "node", TagFilter: "22", capabilities: "node"),
        new("Node 20", RepositoryName: "node", TagFilter: "20", capabilities: "node"),
        new("Node 18", RepositoryName: "node", TagFilter: "18", capabilities: "node"),
    ];

    /// <summary>
    /// Rebuilds the combined array on every access, in the order .NET, Maven, Python, Node.
    /// </summary>
    private static IEnumerable<ImageBasedService> InclusedServices => [.. DotNetServices, .. MavenServices, .. PythonServices, ..NodeServices];

    /// <summary>
    /// Yields the matched text only when it contains a dot or colon. For example, "library/node"
    /// matches "library/n", which has neither, so the result is null.
    /// </summary>
    public string? RegistryName
    {
        get
        {
            var m = HostNameRegex.Match(this.RepositoryName);
            if (!m.Success)
                return null;

            var domain = m.Value;
            return domain.IndexOfAny(['.', ':']) >= 0 ? domain : null;
        }
    }

    /// <summary>
    /// True only for a stored service (Id set) whose name equals a built-in name, ignoring case.
    /// </summary>
    public bool OverridesBuiltIn => this.Id != null && InclusedServices.Any(i => i.Name.Equals(this.Name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Runs lazily, so the database is queried only when the result is enumerated. Stored services
    /// come first, then each built-in group that is not already shadowed by name.
    /// </summary>
    public static IEnumerable<ImageBasedService> GetImageBasedServices(IEnumerable<string>? requiredCapabilities = null)
    {
        var inclused = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var requiredCaps = requiredCapabilities?.ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var ibs in DB.ImageBasedServices_GetImageBasedServices())
        {
            if (requiredCaps?.Count > 0)
            {
                // For example, "dotnet, node" becomes ["dotnet","node"]. A caller requiring only
                // {"dotnet"} is not a superset of that, so the service is skipped.
                var caps = (ibs.Capabilities_Csv ?? string.Empty).Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToArray();

                // If no capabilities are specified by the service
                // or there are some that aren't required by the caller (ex. assetdirs), skip
                if (caps.Length == 0 || !requiredCaps.IsSupersetOf(caps))
                    continue;
            }

            // Recording the name lets the built-in loops below skip a built-in with the same name,
            // ignoring case.
            inclused.Add(ibs.ImageBasedService_Name);
            yield return FromTable(ibs);
        }

        // Each built-in carries a single capability, so a Contains check gives the same result as
        // the superset test applied to stored rows.
        if (requiredCaps == null || requiredCaps.Count == 0 || requiredCaps.Contains("dotnet"))
        {
            foreach (var ibs in DotNetServices)
            {
                if (!inclused.Contains(ibs.Name))
                    yield return ibs;
            }
        }

        if (requiredCaps == null || requiredCaps.Count == 0 || requiredCaps.Contains("maven"))
        {
            foreach (var ibs in MavenServices)
            {
                if (!inclused.Contains(ibs.Name))
                    yield return ibs;
            }
        }

        if (requiredCaps == null || requiredCaps.Count == 0 || requiredCaps.Contains("pypi"))
        {
            foreach (var ibs in PythonServices)
            {
                if (!inclused.Contains(ibs.Name))
                    yield return ibs;
            }
        }

        if (requiredCaps == null || requiredCaps.Count == 0 || requiredCaps.Contains("node"))
        {
            foreach (var ibs in NodeServices)
            {
                if (!inclused.Contains(ibs.Name))
                    yield return ibs;
            }
        }
    }

    /// <summary>
    /// Calling with no arguments passes an empty array, which the main overload treats as no
    /// filter.
    /// </summary>
    public static IEnumerable<ImageBasedService> GetImageBasedServices(params string[] requiredCapabilities) => GetImageBasedServices(requiredCapabilities as IEnumerable<string>);

    /// <summary>
    /// Returns false for a null or empty name. Otherwise a stored row wins over a built-in of the
    /// same name, matching how the listing shadows built-ins.
    /// </summary>
    public static bool TryGetImageBasedService(string? name, [MaybeNullWhen(false)] out ImageBasedService ibs)
    {
        ibs = null;
        if (string.IsNullOrEmpty(name))
            return false;

        if (DB.ImageBasedServices_GetImageBasedService(ImageBasedService_Name: name) is { } t)
        {
            ibs = FromTable(t);
            return true;
        }

        foreach (var i in InclusedServices)
        {
            if (string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                ibs = i;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The match is case-sensitive, so "DotNet" or any unknown code throws.
    /// </summary>
    public static string GetCapabilityDisplay(string capabilityValue) => capabilityValue switch
    {
        "dotnet" => ".NET",
        "pypi" => "PyPI",
        "maven" => "Maven",
        "node" => "NodeJS",
        _ => throw new ArgumentOutOfRangeException("Capability")
    };

    /// <summary>
    /// Reverses the mapping in GetCapabilityDisplay and also throws for any label it does not list,
    /// including a label in different casing.
    /// </summary>
    public static string GetCapabilityValue(string capabilityDisplay) => capabilityDisplay switch
    {
        ".NET" => "dotnet",
        "PyPI" => "pypi",
        "Maven" => "maven",
        "NodeJS" => "node",
        _ => throw new ArgumentOutOfRangeException("Capability")
    };

    /// <summary>
    /// Copies every column directly. Setting Id from the row is what makes OverridesBuiltIn
    /// possible for stored services.
    /// </summary>
    private static ImageBasedService FromTable(Data.Tables.ImageBasedServices s)
    {
        ArgumentNullException.ThrowIfNull(s);

        return new ImageBasedService(
            Name: s.ImageBasedService_Name,
            RepositoryName: s.Repository_Name,
            TagFilter: s.TagFilter_Text,
            CredentialName: s.Credential_Name,
            Id: s.ImageBasedService_Id,
            capabilities: s.Capabilities_Csv
        );
    }
}
