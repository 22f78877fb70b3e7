// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.VariableFunctions;

/// <summary>Binds the property to the function's argument at <see cref="Index"/> (0-based).</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class VariableFunctionParameterAttribute : Attribute
{
    public VariableFunctionParameterAttribute(int index)
    {
        if (index < 0)
            throw new ArgumentOutOfRangeException(nameof(index));
        this.Index = index;
    }

    public int Index { get; }
    public bool Optional { get; set; }
}
