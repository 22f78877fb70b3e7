// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Operations;

/// <summary>The outcome of one unit test.</summary>
public enum UnitTestStatus
{
    Inconclusive,
    Passed,
    Failed
}
