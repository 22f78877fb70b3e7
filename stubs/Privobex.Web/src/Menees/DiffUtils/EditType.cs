// Replacement for the Menees.DiffUtils library the maker's web pages use: only the members this product calls.
namespace Menees.DiffUtils;

/// <summary>What an <see cref="Edit"/> does to the first sequence.</summary>
public enum EditType
{
    None,
    Delete,
    Insert,
    Change
}
