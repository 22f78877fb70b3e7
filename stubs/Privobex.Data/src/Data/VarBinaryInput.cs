// Replacement for the maker's data library: only the members this product calls.
namespace Privobex.Data;

/// <summary>A varbinary(max) argument: the bytes to send (a null argument sends NULL).</summary>
public sealed class VarBinaryInput
{
    public VarBinaryInput(byte[] bytes) => this.Bytes = bytes ?? throw new ArgumentNullException(nameof(bytes));

    public byte[] Bytes { get; }

    public static implicit operator VarBinaryInput(byte[] bytes) => bytes == null ? null : new VarBinaryInput(bytes);
}
