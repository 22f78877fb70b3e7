// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;

namespace Privobex.Extensibility.Operations;

/// <summary>An operation that does its work in <see cref="ExecuteAsync"/>, given the execution's context.</summary>
public abstract class ExecuteOperation : Operation
{
    protected ExecuteOperation()
    {
    }

    /// <summary>A finished task, for operations that complete without awaiting anything.</summary>
    public static Task Complete => Task.CompletedTask;

    public abstract Task ExecuteAsync(IOperationExecutionContext context);
}
