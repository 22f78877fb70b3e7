using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility;

/// <summary>
/// The scope something runs in, with release and build given by number. Null members are not part
/// of the scope.
/// </summary>
public interface IGenericBuildMasterContext : IVariableFunctionContext
{
    int? ApplicationGroupId { get; }
    int? ApplicationId { get; }
    int? DeployableId { get; }
    int? PromotionId { get; }
    string ReleaseNumber { get; }
    string BuildNumber { get; }
}
