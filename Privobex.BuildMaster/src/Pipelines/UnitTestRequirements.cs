/*
 * Three levels of unit-test requirement, starting with none required.
 */
namespace Privobex.BuildMaster.Pipelines;

public enum UnitTestRequirements
{
    NotRequired,
    AllPassing,
    AllPassingOrInclusive
}
