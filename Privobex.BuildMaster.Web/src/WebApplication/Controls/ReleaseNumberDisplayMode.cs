/*
 * Chooses whether a release shows its number, its name, or both.
 */
namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public enum ReleaseNumberDisplayMode
    {
        NumberOnly,
        NameOnly,
        NumberAndName
    }
}
