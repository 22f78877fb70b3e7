// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine.Serialization
{
    /// <summary>
    /// The product imports this namespace in two files without using any of its types; this keeps the
    /// namespace present so that those imports compile.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
