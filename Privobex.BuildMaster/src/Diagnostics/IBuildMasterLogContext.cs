/*
 * Log context that combines both inherited contexts with optional schedule, requirement, provider
 * and listener identifiers.
 */
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Diagnostics;

public interface IBuildMasterLogContext : IBuildMasterContext, IVariableFunctionContext
{
    int? ScheduleId { get; }
    int? RequirementId { get; }
    int? ProviderId { get; }
    int? EventListenerId { get; }
    bool DisplayHeaderNotification { get; }
}
