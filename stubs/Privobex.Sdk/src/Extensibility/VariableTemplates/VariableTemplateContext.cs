// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.VariableTemplates;

/// <summary>Where a template's values are listed (application and environment scope).</summary>
public sealed class VariableTemplateContext
{
    public VariableTemplateContext(int? applicationId = null, int? environmentId = null)
    {
        this.ApplicationId = applicationId;
        this.EnvironmentId = environmentId;
    }

    public int? ApplicationId { get; }
    public int? EnvironmentId { get; }
}
