/*
 * Gives provider editors the server currently selected in a drop-down list of servers.
 */
using System.Web;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
#pragma warning disable 0169, 0414, 0649

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public sealed class ProviderEditorContext : ExtensionEditorContext, IProviderEditorContext
    {
        private DropDownList ddlServers;

        internal ProviderEditorContext(DropDownList ddlServers)
        {
            this.ddlServers = ddlServers;
        }

        public int ServerId
        {
            get
            {
                // Reads the raw posted value of the drop-down from the current request's form by
                // its UniqueID, so an HTTP request must be in progress. Falls back to server 1
                // when the parse call returns null.
                return Privobex.AH.ParseInt(HttpContext.Current.Request.Form[this.ddlServers.UniqueID]) ?? 1;
            }
        }
    }
}
