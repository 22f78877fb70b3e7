// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Documentation;

/// <summary>An example value or use shown in documentation.</summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
public sealed class ExampleAttribute : Attribute
{
    public ExampleAttribute(string text) => this.Text = text;

    public string Text { get; }
}
