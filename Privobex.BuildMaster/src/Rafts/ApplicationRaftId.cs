/*
 * Declares an empty internal class that has no members at all.
 */
namespace Privobex.BuildMaster.Rafts
{
    internal class ApplicationRaftId { }
}
