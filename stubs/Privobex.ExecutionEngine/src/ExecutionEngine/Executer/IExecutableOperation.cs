// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Threading.Tasks;

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>
    /// An operation as the product supplies it to the executer: it reads its arguments from the
    /// statement (expanding them through the context), does its work, and writes its outputs back
    /// through <see cref="IExecuterContext.SetVariableValue"/>.
    /// </summary>
    public interface IExecutableOperation
    {
        /// <summary>Returns how it went; Error (or a thrown <see cref="ExecutionFailureException"/>) fails the statement.</summary>
        Task<ExecutionStatus> ExecuteAsync(ActionStatement statement, IExecuterContext context);
    }
}
