// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Documentation;

/// <summary>A note shown with a component or property in documentation.</summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public sealed class NoteAttribute : Attribute
{
    public NoteAttribute(string text) => this.Text = text;

    public NoteAttribute(string heading, string text)
    {
        this.Heading = heading;
        this.Text = text;
    }

    public string Heading { get; }
    public string Text { get; }
}
