/*
 * A permission-checked modal link styled with the SmallRunButton CSS class.
 */
namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SmallRunButton : SecuredModalHyperLink
    {
        public SmallRunButton()
        {
            this.Class = "SmallRunButton";
        }
    }
}
