namespace Privobex.BuildMaster.Files;

/// <summary>
/// Represents a difference between first and second versions of a string.
/// </summary>
[Serializable]
public sealed class TextDifference : IEquatable<TextDifference?>
{
    /// <summary>
    /// Null text is stored as empty, so Text is never null.
    /// </summary>
    internal TextDifference(TextDifferenceType differenceType, string? text)
    {
        this.DifferenceType = differenceType;
        this.Text = text ?? string.Empty;
    }

    /// <summary>
    /// Gets the type of the difference.
    /// </summary>
    public TextDifferenceType DifferenceType { get; }
    /// <summary>
    /// Gets the changed text.
    /// </summary>
    public string Text { get; }

    /// <inheritdoc/>
    public bool Equals(TextDifference? other) => InternalEquals(this, other);
    /// <inheritdoc/>
    public override bool Equals(object? obj) => this.Equals(obj as TextDifference);
    /// <inheritdoc/>
    public override int GetHashCode() => this.Text.GetHashCode();

    /// <inheritdoc/>
    public override string ToString()
    {
        switch (this.DifferenceType)
        {
            case TextDifferenceType.Delete:
                return "Deleted: " + this.Text;
            case TextDifferenceType.Insert:
                return "Inserted: " + this.Text;
            // Any other difference type prints the text with no prefix.
            default:
                return this.Text;
        }
    }

    private static bool InternalEquals(TextDifference? a, TextDifference? b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null || b is null)
            return false;

        return a.DifferenceType == b.DifferenceType && a.Text == b.Text;
    }
}
