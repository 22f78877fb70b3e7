// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Documentation;

/// <summary>A tag (or several) that groups a component, page or topic in documentation and search.</summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public sealed class TagAttribute : Attribute
{
    public TagAttribute(string tag) => this.Tags = [tag];

    public TagAttribute(params string[] tags) => this.Tags = tags ?? [];

    /// <summary>The first tag.</summary>
    public string Tag => this.Tags.Count > 0 ? this.Tags[0] : null;

    public IReadOnlyList<string> Tags { get; }
}
