/*
 * Lists the products an extension feed serves, which set the feed group and the package file
 * extension.
 */
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    internal enum OtterDenProduct
    {
        BuildMaster,
        ProGet,
        Otter
    }
}
