/*
 * A permission-checked modal link styled with the SmallEditButton CSS class.
 */
namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SmallEditButton : SecuredModalHyperLink
    {
        public SmallEditButton()
        {
            this.Class = "SmallEditButton";
        }
    }
}
