/*
 * Renders an image-and-text link and, when it has a Title or Text, follows it with a hidden div
 * holding Text and a jQuery script that attaches the cluetip plugin to the link, using that div as
 * the tip body. The constructor sets default position and icon and hooks PreRender to fix the
 * client ID and include the cluetip script, so both exist before Render writes markup that refers
 * to them.
 */
using System.Web.UI;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// A creative name, if I do say so myself.
    /// </summary>
    public sealed class ClueTip : ImageTextHyperLink
    {
        #region Enums

        public enum PositionBys
        {
            auto,
            mouse,
            bottomTop,
            @fixed
        }

        #endregion

        #region Construction

        public ClueTip()
        {
            this.PositionBy = PositionBys.bottomTop;
            this.ImageUrl = "/Resources/Images/Icons/info.png";
            this.PreRender += (s, e) =>
            {
                // The emitted script selects the link by ClientID, so an ID must exist before
                // rendering.
                this.EnsureID();
                this.IncludeClientResourceInPage(ClientScripting.ClientScripts.cluetip);
            };
        }

        #endregion

        #region Properties

        public string Title { get; set; }

        public PositionBys PositionBy { get; set; }

        #endregion

        #region Methods

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            if (!string.IsNullOrEmpty(this.Title) || !string.IsNullOrEmpty(this.Text))
            {
                // The inner Format has no arguments and only unescapes braces, turning {{0}} into
                // {0} and {{{{ into {{; the outer Format then fills ClientID, Text and the
                // JSON-encoded Title, e.g. positionBy: 'bottomTop'.
                writer.Write(
                    string.Format(
                        string.Format(
                            "<div id=\"{{0}}_tip\" style=\"display:none;\">{{1}}</div><script type=\"text/javascript\">$(function(){{{{$('#{{0}}').attr('rel', '#{{0}}_tip').attr('title', '{{2}}').cluetip({{{{local: true,closePosition: 'title',arrows: true,showTitle: true" + string.Format(",positionBy: '{0}'", this.PositionBy.ToString()) + ",sticky: true,mouseOutClose:true}}}}); }});</script>"
                        ), 
                        this.ClientID, 
                        this.Text,
                        Util.JavaScript.JsonEncode(this.Title, true)
                    )
                );
            }
        }

        #endregion
    }
}
