// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Extensions.Scripting;

namespace Privobex.Extensibility.ScriptLanguages;

/// <summary>What a script declares about itself: parameters and description; or why it could not be read.</summary>
public sealed class ScriptInfo
{
    public ScriptInfo(IReadOnlyList<ScriptParameterInfo> parameters, string description, IReadOnlyList<string> warnings, string displayName, string iconUrl, string documentationUrl)
    {
        this.Parameters = parameters ?? [];
        this.Description = description;
        this.Warnings = warnings ?? [];
        this.DisplayName = displayName;
        this.IconUrl = iconUrl;
        this.DocumentationUrl = documentationUrl;
    }
    public ScriptInfo(Exception error)
    {
        this.Error = error ?? throw new ArgumentNullException(nameof(error));
        this.Parameters = [];
        this.Warnings = [];
    }

    public IReadOnlyList<ScriptParameterInfo> Parameters { get; }
    public string Description { get; }
    public IReadOnlyList<string> Warnings { get; }
    public string DisplayName { get; }
    public string IconUrl { get; }
    public string DocumentationUrl { get; }
    public Exception Error { get; }
}
