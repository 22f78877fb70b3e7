/*
 * Base for general executions. Subclasses implement ExecuteAsync, and progress stays null unless
 * GetProgress is overridden.
 */
using Privobex.BuildMaster.Execution;

namespace Privobex.BuildMaster.GeneralExecutions;

public abstract class GeneralExecution
{
    public abstract Task ExecuteAsync(IGeneralExecutionContext context);

    public virtual ActiveExecutionStatus? GetProgress()
    {
        return null;
    }
}
