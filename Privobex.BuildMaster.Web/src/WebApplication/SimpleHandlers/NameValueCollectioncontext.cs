/*
 * Declares an empty internal class that has no members.
 */
namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    internal class NameValueCollectioncontext
    {
    }
}
