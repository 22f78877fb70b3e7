// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.UserDirectories;

/// <summary>Decides what a user may do (the product implements it).</summary>
public interface ITaskChecker
{
}
