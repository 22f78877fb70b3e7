/*
 * A message carrying an optional build id. Null is allowed, and the parameterless constructor
 * leaves it null.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.Messaging;

#nullable disable

public sealed class RunPromotionRequirementVerifierExecuterMessage : ServiceMessage
{
    public RunPromotionRequirementVerifierExecuterMessage()
    {
    }

    public RunPromotionRequirementVerifierExecuterMessage(int? buildId)
    {
        this.BuildId = buildId;
    }

    [SlimSerializable]
    public int? BuildId { get; set; }
}
