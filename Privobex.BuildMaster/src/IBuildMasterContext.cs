/*
 * Extends the variable-function context with the application group, application, promotion, build,
 * release, pipeline and stage in scope; the integer ids are nullable, so any may be absent.
 */
namespace Privobex.BuildMaster
{
    using Privobex.BuildMaster.Rafts;
    using Privobex.Extensibility.VariableFunctions;

    public interface IBuildMasterContext : IVariableFunctionContext
    {
        int? ApplicationGroupId { get; }
        int? ApplicationId { get; }
        int? PromotionId { get; }
        int? BuildId { get; }
        int? ReleaseId { get; }
        /// <summary>
        /// The pipeline is identified by a RaftItemId rather than an int, and its stage by name.
        /// </summary>
        RaftItemId PipelineId { get; }
        string PipelineStageName { get; }
    }
}
