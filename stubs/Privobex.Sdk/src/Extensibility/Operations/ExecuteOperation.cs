// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;

namespace Privobex.Extensibility.Operations;

/// <summary>An operation that does its work in <see cref="ExecuteAsync"/>, given the execution's context.</summary>
public abstract class ExecuteOperation : Operation
{
    protected ExecuteOperation()
    {
    }

    public abstract Task ExecuteAsync(IOperationExecutionContext context);
}
