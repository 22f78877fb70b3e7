/*
 * Base for manually run work; progress reporting is optional and defaults to null.
 */
using System.Threading.Tasks;
using Privobex.BuildMaster.Execution;

namespace Privobex.BuildMaster.ManualExecutions
{
    public abstract class ManualExecution
    {
        public abstract Task ExecuteAsync(IManualExecutionContext context);
        public virtual ActiveExecutionStatus GetProgress() => null;
    }
}
