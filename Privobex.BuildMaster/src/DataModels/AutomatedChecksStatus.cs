/*
 * Holds the result of one automated promotion check as a requirement state plus a rich
 * description; the string constructor wraps its text in a RichDescription and defers to the other
 * constructor.
 */
using Privobex.Documentation;
using Privobex.Extensibility.PromotionRequirements;

namespace Privobex.BuildMaster.DataModels;

public sealed class AutomatedChecksStatus
{
    public AutomatedChecksStatus( PromotionRequirementState state, string description )
        : this( state, new RichDescription( description ) )
    {
    }

    public AutomatedChecksStatus( PromotionRequirementState state, RichDescription description )
    {
        this.State = state;
        this.Description = description;
    }

    public PromotionRequirementState State { get; }
    public RichDescription Description { get; }
}
