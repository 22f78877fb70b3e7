// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Documentation;

/// <summary>A part of a <see cref="RichDescription"/> that renders its own HTML.</summary>
public abstract class DescriptionElement
{
    public abstract string ToHtml();
}
