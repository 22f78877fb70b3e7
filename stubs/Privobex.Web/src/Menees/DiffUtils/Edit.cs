// Replacement for the Menees.DiffUtils library the maker's web pages use: only the members this product calls.
namespace Menees.DiffUtils;

/// <summary>One block of lines that differs between sequence A and sequence B.</summary>
public sealed class Edit
{
    internal Edit(EditType type, int startA, int startB, int length)
    {
        this.Type = type;
        this.StartA = startA;
        this.StartB = startB;
        this.Length = length;
    }

    public EditType Type { get; }
    /// <summary>The first line of the block in sequence A.</summary>
    public int StartA { get; }
    /// <summary>The first line of the block in sequence B.</summary>
    public int StartB { get; }
    /// <summary>The number of lines in the block (the same in A and B for a change).</summary>
    public int Length { get; }
}
