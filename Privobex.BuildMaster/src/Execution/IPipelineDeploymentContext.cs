/*
 * Exposes the promotion identifier of a pipeline deployment.
 */
namespace Privobex.BuildMaster.Execution;

public interface IPipelineDeploymentContext
{
    int PromotionId { get; }
}
