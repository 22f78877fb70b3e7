/*
 * Extends ValidatingTextBox with a "..." button that opens a modal popup page for building a
 * connection string; the popup gets the database type, this box's client ID as parentEl and
 * ServerId in its query string.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster;
using System.Xml.Serialization;
using System.Data.SqlClient;
using Privobex.BuildMaster.Data;
using Privobex;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    public class ConnectionStringTextBox : ValidatingTextBox
    {
        public enum DbTypes
        {
            SqlServer
        }

        private DbTypes _DbType;
        public DbTypes DbType
        {
            get { return _DbType; }
            set { _DbType = value; }
        }

        /// <summary>
        /// Defaults to 1 when no server is set; the value is passed through unchanged as serverId.
        /// </summary>
        private int _ServerId = 1;
        public int ServerId
        {
            get { return _ServerId; }
            set { _ServerId = value; }
        }


        protected override void OnPreRender( EventArgs e )
        {
            Privobex.Web.Controls.CExtensions.IncludeClientResourceInPage(this, ClientScripting.ClientScripts.jq123.jqmodal);

            // Comparing with a fresh ValidatingTextBox's width tells whether Width was left at its
            // default; only then is the box widened to 300 pixels.
            if( this.Width == new ValidatingTextBox().Width ) //A bit of a hack, but I don't know another way
                this.Width = new Unit( 300, UnitType.Pixel );

            base.OnPreRender( e );
        }

        protected override void Render( HtmlTextWriter writer )
        {
            base.Render( writer );

            // SqlServer is the only member of DbTypes and also its default, so as declared the
            // button and modal link are written after the box and its validators.
            if( this.DbType == DbTypes.SqlServer )
            {
                writer.Write( "<input type=\"button\" value=\"...\" id=\"btn_{0}\">", this.ClientID );
                writer.Write( ModalHyperlink.CreateModalLink( "btn_" + this.ClientID, string.Format( "/_R/BuildMaster.Web.Controls/Privobex.BuildMaster.Web.Controls.ConnectionStringTextbox_Popup.aspx?dbType={0}&parentEl={1}&serverId={2}", DbType, this.ClientID, ServerId ) ) );
            }
        }

    }
}
