// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Documentation;

/// <summary>A tag that groups a component, page or topic in documentation and search.</summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public sealed class TagAttribute : Attribute
{
    public TagAttribute(string tag) => this.Tag = tag;

    public string Tag { get; }
}
