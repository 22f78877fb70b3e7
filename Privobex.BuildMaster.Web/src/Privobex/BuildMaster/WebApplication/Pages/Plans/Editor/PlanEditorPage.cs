using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.WebApplication.Pages.Plans.Editor
{
    /// <summary>
    /// A plan's OtterScript as text: shown to those who may view plans, saved by those who may edit them.
    /// </summary>
    [CanonicalUrl("/plans/editor")]
    [ModalPage(MinimumWidth = 800, MinimumHeight = 650)]
    [SecuredTaskRequired(BuildMasterSecuredTask.Rafts_View)]
    internal sealed class PlanEditorPage : BuildMasterSimplePage, ISecuredByApplication
    {
        [RaftItemIdQueryStringArgument]
        public RaftItemId PlanId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Version { get; set; }

        protected override FauxMasterPage FauxMasterPage => FauxMasterPages.PopupWindowPage;
        int? ISecuredByApplication.ApplicationId => (int?)this.PlanId?.ApplicationId;

        public static string BuildUrl(RaftItemId planId, string version = null) => BuildUrl<PlanEditorPage>(Arg("PlanId", planId), Arg("Version", version));
        public static string BuildUrl(RaftItemLoadResults plan, string version) => BuildUrl(plan.RaftItemId, version);

        protected override async Task CreateChildControlsAsync()
        {
            var planInfo = await RaftItems.GetItemAsync(this.PlanId, this.Version);
            if (!planInfo.Exists)
                throw new HttpException(404, "Invalid plan ID.");

            bool canEdit = this.User.CanPerformTask(BuildMasterSecuredTask.PlansEdit, applicationId: (int?)planInfo.ApplicationId);
            this.Title = (canEdit ? "Edit " : string.Empty) + planInfo.GetScopedName(null) + " Plan";

            var txtScript = new SimpleCodeEditor
            {
                Text = planInfo.Item.ReadAllText(),
                ReadOnly = !canEdit
            };
            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save",
                ClickAsync = async () =>
                {
                    if (!this.User.CanPerformTask(BuildMasterSecuredTask.PlansEdit, applicationId: (int?)planInfo.ApplicationId))
                        throw new HttpException(403, "Access denied.");
                    await RaftItems.WriteItemAsync(planInfo.RaftItemId, txtScript.Text);
                    this.CloseModalWindow();
                },
                Visible = canEdit
            };

            this.MainContent.Add(
                new FlexPopupEditor(
                    txtScript,
                    new FlexActionButtonContainer(
                        btnSave,
                        new CloseModalButtonLink()
                    )
                )
            );
        }
    }
}
