// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>One change script run on a database.</summary>
public sealed class ChangeScriptExecutionRecord
{
    public ChangeScriptExecutionRecord(ChangeScriptId id, string name, DateTime executionDate, bool successfullyExecuted)
    {
        this.Id = id ?? throw new ArgumentNullException(nameof(id));
        this.Name = name;
        this.ExecutionDate = executionDate;
        this.SuccessfullyExecuted = successfullyExecuted;
    }

    public ChangeScriptId Id { get; }
    public string Name { get; }
    public DateTime ExecutionDate { get; }
    public bool SuccessfullyExecuted { get; }
}
