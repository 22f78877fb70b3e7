using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// An extended hyperlink control that displays a picture and/or text with text-to-picture location if both are used.
    /// </summary>
    public class ImageTextHyperlink : HyperLink
    {
        /// <summary>
        /// Help text for the Image displayed.
        /// </summary>
        public virtual string AlternateText
        {
            get;
            set;
        }

        /// <summary>
        /// Location of the image compared to the text.
        /// </summary>
        public virtual ImageLocations ImageLocation
        {
            get;
            set;
        }

        /// <summary>
        /// OnClick javascript
        /// </summary>
        public virtual string OnClientClick
        {
            get { return this.Attributes[ "onclick" ]; }
            set { this.Attributes[ "onclick" ] = value; }
        }

        /// <summary>
        /// Whether the parent page is redirected to the NavigateUrl when the hyperlink is clicked.
        /// </summary>
        public virtual bool RedirectParentPage
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a hyperlink that will optionally contain an image and/or hyper link text.
        /// </summary>
        public ImageTextHyperlink()
        {
            // Built at PreRender, so a NavigateUrl changed during the page lifecycle is still
            // used. This overwrites any OnClientClick set earlier.
            this.PreRender += delegate( object s, EventArgs e )
            {
                if( RedirectParentPage )
                    this.OnClientClick = String.Format( "if (parent) parent.location = '{0}';", CUtil.JavaScript.Escape( ResolveUrl( this.NavigateUrl ) ) );
            };
        }

        protected override void RenderContents( HtmlTextWriter writer )
        {
            // With an image, the image is always rendered first. NoText returns right after it,
            // while LeftWithText adds encoded text and closes the div.
            if( !String.IsNullOrEmpty( this.ImageUrl ) )
            {
                // After writes the text first and ends with the image.
                if( this.ImageLocation == ImageLocations.After )
                    writer.Write( "<span style=\"vertical-align: middle; margin-right: 5px;\">" + HttpUtility.HtmlEncode( this.Text ) + "</span>" );

                if( this.ImageLocation == ImageLocations.LeftWithText )
                    writer.Write( "<div>" );

                Image image = new Image();
                image.ImageUrl = this.ImageUrl;
                image.AlternateText = this.AlternateText;
                image.Style.Add( System.Web.UI.HtmlTextWriterStyle.VerticalAlign, "middle" );
                image.RenderControl( writer );

                if( this.ImageLocation == ImageLocations.NoText || this.ImageLocation == ImageLocations.After )
                    return;

                // Text is HTML-encoded here, just as in the text-only branch below.
                writer.Write( "<span style=\"vertical-align: middle; margin-left: 5px;\">" + HttpUtility.HtmlEncode( this.Text ) + "</span>" );

                writer.Write( "</div>" );
            }
            else if( !String.IsNullOrEmpty( this.Text ) )
                writer.WriteEncodedText( this.Text );
        }

        /// <summary>
        /// Specifies placement of the text and the image.
        /// </summary>
        public enum ImageLocations
        {
            /// <summary>
            /// Text will not be displayed.
            /// </summary>
            NoText,
            /// <summary>
            /// Image will be displayed on the left and text will be displayed on the right.
            /// </summary>
            LeftWithText,
            /// <summary>
            /// Text will be displayed on the left and the image on the right.
            /// </summary>
            After
        }
    }
}
