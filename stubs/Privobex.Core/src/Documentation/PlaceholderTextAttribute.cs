// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Documentation;

/// <summary>The text an editor shows in an empty field.</summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
public sealed class PlaceholderTextAttribute : Attribute
{
    public PlaceholderTextAttribute(string text) => this.Text = text;

    public string Text { get; }
}
