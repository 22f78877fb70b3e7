/*
 * Six outcome states, from Success and NotApplicable through Pending and Loading to Warning and
 * Failed, for showing a status.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Web;
using Privobex.Documentation;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    public enum StatusType
    {
        Success,
        NotApplicable,
        Pending,
        Loading,
        Warning,
        Failed
    }
}
