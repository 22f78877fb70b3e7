// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Diagnostics
{
    /// <summary>How important a logged message is, from least to most.</summary>
    public enum MessageLevel
    {
        Debug,
        Information,
        Warning,
        Error
    }
}
