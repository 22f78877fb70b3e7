// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.IssueTrackers;

/// <summary>An issue tracker resource that names the field holding an issue's version.</summary>
public interface IVersionFieldProvider
{
    string GetVersionFieldName();
}
