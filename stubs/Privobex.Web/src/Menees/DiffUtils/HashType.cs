// Replacement for the Menees.DiffUtils library the maker's web pages use: only the members this product calls.
namespace Menees.DiffUtils;

/// <summary>How lines are hashed before they are compared; every kind compares whole lines here.</summary>
public enum HashType
{
    CRC32,
    HashCode,
    Unique
}
