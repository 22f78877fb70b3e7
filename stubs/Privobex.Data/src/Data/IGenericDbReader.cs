// Replacement for the maker's data library: only the members this product calls.
namespace Privobex.Data;

/// <summary>Forward-only reader over the result sets of a stored procedure call.</summary>
public interface IGenericDbReader : IDisposable, IAsyncDisposable
{
    int FieldCount { get; }
    string GetName(int ordinal);
    object GetValue(int ordinal);
    bool IsDBNull(int ordinal);
    YNIndicator GetYNIndicator(int ordinal);
    bool Read();
    Task<bool> ReadAsync(CancellationToken cancellationToken = default);
    bool NextResult();
    Task<bool> NextResultAsync(CancellationToken cancellationToken = default);
}
