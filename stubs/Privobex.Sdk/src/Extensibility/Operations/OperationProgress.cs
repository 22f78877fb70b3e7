// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Operations;

/// <summary>How far a running operation has come.</summary>
public sealed class OperationProgress
{
    public OperationProgress(int? percent, string message = null, bool indeterminate = false)
    {
        if (percent < 0 || percent > 100)
            throw new ArgumentOutOfRangeException(nameof(percent));
        this.Percent = percent;
        this.Message = message;
        this.Indeterminate = indeterminate;
    }

    public int? Percent { get; }
    public string Message { get; }
    public bool Indeterminate { get; }

    public override string ToString() => (this.Percent.HasValue ? this.Percent + "% " : string.Empty) + this.Message;
}
