/*
 * Lists the three numbering schemes a package number can follow.
 */
namespace Privobex.BuildMaster.Applications
{
    public enum PackageNumberScheme
    {
        Sequential,
        Unique,
        DateTimeBased
    }
}
