// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Configuration.Sources
{
    /// <summary>Where a <see cref="Config"/> section keeps its values: one string per scope and key.</summary>
    public interface IConfigSource
    {
        string ReadConfigValue(string scope, string key);
        void WriteConfigValue(string scope, string key, string value);
    }
}
