/*
 * A permission-checked modal link drawn as a delete icon, with ModalHeight set to 300.
 */
namespace Privobex.BuildMaster.Web.Controls
{
    public class SmallDeleteButton : SecuredModalHyperLink
    {
        public SmallDeleteButton()
        {
            this.Class = "icon delete";
            this.ModalHeight = 300;
        }
    }
}
