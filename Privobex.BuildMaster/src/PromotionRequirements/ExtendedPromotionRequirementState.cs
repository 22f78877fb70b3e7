/*
 * Lists the states a promotion requirement can report; zero means Unknown.
 */
namespace Privobex.BuildMaster.PromotionRequirements
{
    public enum ExtendedPromotionRequirementState
    {
        Unknown = 0,
        Checking = 1,
        NotMet = 2,
        NotRequired = 3,
        Met = 4,
        Error = 5
    }
}
