// Replacement for the maker's data library: only the members this product calls.
namespace Privobex.Data;

/// <summary>A varbinary(max) argument: bytes, or null when no value is given.</summary>
public readonly struct VarBinaryInput
{
    private readonly byte[] bytes;

    public VarBinaryInput(byte[] bytes) => this.bytes = bytes;

    public byte[] Bytes => this.bytes;

    /// <summary>The value sent to the database: the bytes, or null.</summary>
    public object ToSqlValue() => this.bytes;

    public static implicit operator VarBinaryInput(byte[] bytes) => new(bytes);
}
