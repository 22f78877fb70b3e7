/*
 * Renders its text HTML-encoded with line breaks kept as <br/>; for example "a<b\r\nc" is written
 * as "a&lt;b<br/>c", and null text writes nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    public class HtmlEncodedLiteral : LiteralControl
    {
        public HtmlEncodedLiteral()
            : base()
        { }

        public HtmlEncodedLiteral( string text )
            : base( text )
        { }

        protected override void Render( HtmlTextWriter output )
        {
            // Replacing CRLF before LF makes each Windows line break yield a single <br/>.
            var text =
                ( HttpUtility.HtmlEncode( this.Text ?? string.Empty ) ?? string.Empty )
                .Replace( "\r\n", "\n" )
                .Replace( "\n", "<br/>" );

            output.Write( text );
        }
    }
}
