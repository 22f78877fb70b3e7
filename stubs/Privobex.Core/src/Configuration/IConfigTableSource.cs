// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Configuration
{
    /// <summary>Marks the class that reads and writes the rows of a configuration table.</summary>
    public interface IConfigTableSource
    {
    }
}
