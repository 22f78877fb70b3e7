/*
 * A permission-checked modal link styled with the SmallAddButton CSS class.
 */
namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SmallAddButton : SecuredModalHyperLink
    {
        public SmallAddButton()
        {
            this.Class = "SmallAddButton";
        }
    }
}
