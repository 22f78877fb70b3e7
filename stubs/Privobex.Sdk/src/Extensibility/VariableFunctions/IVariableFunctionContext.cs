// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;

namespace Privobex.Extensibility.VariableFunctions;

/// <summary>Where a variable function is evaluated: the ids of the scope it runs in.</summary>
public interface IVariableFunctionContext
{
    int? ProjectId { get; }
    int? EnvironmentId { get; }
    int? ServerId { get; }
    int? ServerRoleId { get; }
    int? ExecutionId { get; }
    CancellationToken CancellationToken { get; }
}
