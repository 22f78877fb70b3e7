#pragma warning disable 1591

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    public partial class Promotion
    {
        protected global::Privobex.BuildMaster.Web.Controls.BuildMasterStyledTable tblPromotionDetails;
        protected global::Privobex.BuildMaster.Web.Controls.InfoBox ctlOverridePromotionStatus;
        protected global::Privobex.Web.Controls.ValidatingTextBox txtOverrideReason;
        protected global::System.Web.UI.WebControls.Button btnOverridePromotionStatus;
        protected global::Privobex.BuildMaster.Web.Controls.InfoBox ctlReExecute;
        protected global::System.Web.UI.WebControls.Literal litReExecuteDescription;
        protected global::Privobex.BuildMaster.Web.Controls.BuildMasterStyledTable tblPromotionRequirements;
        protected global::Privobex.BuildMaster.Web.Controls.BuildMasterStyledTable tblApprovalsRequired;
        protected global::Privobex.BuildMaster.Web.Controls.BuildMasterStyledTable tblApprovalsReceived;
        protected global::Privobex.BuildMaster.Web.Controls.BuildMasterStyledTable tblExecutions;
        protected global::Privobex.BuildMaster.Web.Controls.ReleaseNotesTable tblReleaseNotes;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ctlRecipes;
    }
}
