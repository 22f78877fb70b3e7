/*
 * Serves as an empty abstract base, derived from CanonicalPageBase, for the test pages; it adds no
 * members.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.TestPages
{
    abstract class TestPageBase : CanonicalPageBase
    {
    }
}
