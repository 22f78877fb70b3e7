/*
 * Renders one server's status as a span with id "server-{ServerID}" that holds a tooltip from
 * Title, a status icon and the status name, or "Inactive" when IsActive is false.
 * GetStatusImageStatus turns a status code and the active flag into the icon state.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.Controls;

using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;

namespace Privobex.BuildMaster.Web.Controls
{
    internal class ServerStatus : Control
    {
        public ServerStatus ()
        {
            // Defaults to active, so the real status is shown unless a caller sets this to false.
            IsActive = true;
        }

        public int ServerID { get; set; }
        public string Title { get; set; }
        public string StatusCode { get; set; }

        public bool IsActive { get; set; }

        protected override void CreateChildControls()
        {
            // Title is HTML-encoded for the attribute; a null Title gives an empty tooltip.
            this.Controls.Add ( new LiteralControl ( "<span title=\"" + HttpUtility.HtmlEncode ( Title ?? "" ) + "\" id=\"server-" + ServerID + "\">" ) );
            this.Controls.Add ( new StatusImg { Status = GetStatusImageStatus ( StatusCode, IsActive ) } );
            this.Controls.Add ( new LiteralControl ( " <span>" + ( IsActive ? Privobex.BuildMaster.Data.Domains.ServerStatus.GetName ( StatusCode ) : "Inactive" ) ) );
            // This closes the inner span opened in the previous literal; the next literal closes
            // the outer span.
            this.Controls.Add ( new LiteralControl ( "</span>" ) );
            this.Controls.Add ( new LiteralControl ( "</span>" ) );
        }
        protected override void Render ( HtmlTextWriter writer )
        {
            // Builds the child controls before rendering in case nothing else has triggered
            // CreateChildControls yet.
            this.EnsureChildControls();
            base.Render ( writer );
        }

        /// <summary>
        /// Inactive wins over any code, and unknown codes give NotApplicable; for example, Locked
        /// with active true gives Warning, and Ready with active false gives NotApplicable.
        /// </summary>
        internal static StatusType GetStatusImageStatus ( string serverStatusCode, bool active )
        {
            if ( !active )
                return StatusType.NotApplicable;

            if ( serverStatusCode == Privobex.BuildMaster.Data.Domains.ServerStatus.Ready )
                return StatusType.Success;

            if ( serverStatusCode == Privobex.BuildMaster.Data.Domains.ServerStatus.Executing || serverStatusCode == Privobex.BuildMaster.Data.Domains.ServerStatus.Checking || serverStatusCode == Privobex.BuildMaster.Data.Domains.ServerStatus.Updating )
                return StatusType.Loading;

            if ( serverStatusCode == Privobex.BuildMaster.Data.Domains.ServerStatus.Locked || serverStatusCode == Privobex.BuildMaster.Data.Domains.ServerStatus.Outdated )
                return StatusType.Warning;

            if ( serverStatusCode == Privobex.BuildMaster.Data.Domains.ServerStatus.Error )
                return StatusType.Failed;

            return StatusType.NotApplicable;
        }
    }
}
