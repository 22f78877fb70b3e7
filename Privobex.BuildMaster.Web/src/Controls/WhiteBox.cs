/*
 * A Div preset with the "white-box padded-box" classes. Each constructor passes any content to Div
 * and then sets the same class.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class WhiteBox : Div
    {
        public WhiteBox()
        {
            this.Class = "white-box padded-box";
        }
        public WhiteBox(object content)
            : base(content)
        {
            this.Class = "white-box padded-box";
        }
        public WhiteBox(params object[] content)
           : base(content)
        {
            this.Class = "white-box padded-box";
        }
    }
}
