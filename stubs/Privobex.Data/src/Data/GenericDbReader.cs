// Replacement for the maker's data library: only the members this product calls.
using System.Data.Common;

namespace Privobex.Data;

/// <summary>
/// <see cref="IGenericDbReader"/> over a provider's data reader. Indicators are read as the
/// codes "Y"/"N" unless a provider overrides <see cref="GetYNIndicator"/>.
/// </summary>
public class GenericDbReader<TReader> : IGenericDbReader where TReader : DbDataReader
{
    public GenericDbReader(TReader reader) => this.Reader = reader ?? throw new ArgumentNullException(nameof(reader));

    protected TReader Reader { get; }

    public int FieldCount => this.Reader.FieldCount;
    public string GetName(int ordinal) => this.Reader.GetName(ordinal);
    public virtual object GetValue(int ordinal) => this.Reader.GetValue(ordinal);
    public bool IsDBNull(int ordinal) => this.Reader.IsDBNull(ordinal);
    public virtual YNIndicator GetYNIndicator(int ordinal)
    {
        var value = this.Reader.GetValue(ordinal);
        return value is bool b ? new YNIndicator(b) : YNIndicator.Parse(Convert.ToString(value));
    }
    public bool Read() => this.Reader.Read();
    public Task<bool> ReadAsync(CancellationToken cancellationToken = default) => this.Reader.ReadAsync(cancellationToken);
    public bool NextResult() => this.Reader.NextResult();
    public Task<bool> NextResultAsync(CancellationToken cancellationToken = default) => this.Reader.NextResultAsync(cancellationToken);
    public void Dispose() => this.Reader.Dispose();
    public ValueTask DisposeAsync()
    {
        this.Reader.Dispose();
        return default;
    }
}
