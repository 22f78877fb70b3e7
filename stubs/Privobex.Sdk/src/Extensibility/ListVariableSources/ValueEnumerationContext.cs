// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.ListVariableSources;

/// <summary>The scope in which a list variable's values are listed.</summary>
public sealed class ValueEnumerationContext
{
    public ValueEnumerationContext(int? applicationId, int? releaseId = null, int? buildId = null, string pipelineStageName = null)
    {
        this.ApplicationId = applicationId;
        this.ReleaseId = releaseId;
        this.BuildId = buildId;
        this.PipelineStageName = pipelineStageName;
    }

    public ValueEnumerationContext(int? applicationId, int? releaseId, int? buildId, string pipelineStageName, IReadOnlyDictionary<string, string> variables)
        : this(applicationId, releaseId, buildId, pipelineStageName)
    {
        this.Variables = variables;
    }

    public int? ApplicationId { get; }
    public int? ProjectId => this.ApplicationId;
    public int? ReleaseId { get; }
    public int? BuildId { get; }
    public string PipelineStageName { get; }
    public string ReleaseNumber { get; set; }
    public string BuildNumber { get; set; }
    public int? DeploymentSetId { get; set; }
    /// <summary>Variables the values may refer to.</summary>
    public IReadOnlyDictionary<string, string> Variables { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}
