namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases
{
    public partial class EditNote
    {
        protected System.Web.UI.WebControls.TextBox txtReleaseNumber;
        protected System.Web.UI.WebControls.DropDownList ddlBuild;
        protected Privobex.BuildMaster.Web.Controls.StyledCustomValidator vcstddlBuild;
        protected System.Web.UI.WebControls.DropDownList ddlPromotion;
        protected Privobex.Web.Controls.ValidatingTextBox txtNotes;
        protected System.Web.UI.WebControls.Button btnSave;
        protected Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink CloseModalButtonLink1;
    }
}
