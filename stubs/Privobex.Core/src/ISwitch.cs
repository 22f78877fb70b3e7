// Replacement for the maker's core library: only the members this product calls.
namespace Privobex;

/// <summary>A value-switch whose cases are given: End() gives the matched result.</summary>
public interface ISwitch<TResult>
{
    TResult End();
}
