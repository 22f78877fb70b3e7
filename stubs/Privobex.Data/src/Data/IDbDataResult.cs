// Replacement for the maker's data library: only the members this product calls.
namespace Privobex.Data;

/// <summary>
/// The open result of a stored procedure call: its result sets, read in order with
/// <see cref="DatabaseContext.ReadAndAdvance{T}(IDbDataResult)"/>, then its output values.
/// </summary>
public interface IDbDataResult : IDisposable, IAsyncDisposable
{
    IGenericDbReader Reader { get; }
    void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args);
}
