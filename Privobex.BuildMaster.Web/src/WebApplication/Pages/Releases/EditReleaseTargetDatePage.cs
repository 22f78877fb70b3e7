/*
 * A modal that creates or edits a named target date range for a release. The release comes from
 * the ReleasePage base class, and the optional ReleaseTargetDateId picks an existing target. On
 * save, the end date is normalized so it is never empty or earlier than the start.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Releases
{
    [ModalPage]
    [CanonicalUrl("/releases/edit-target-date")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditReleaseTargetDates)]
    internal sealed class EditReleaseTargetDatePage : ReleasePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ReleaseTargetDateId { get; set; }

        public static string BuildUrl(int releaseId, int? releaseTargetDateId = null) => HttpArgumentProvider.BuildUrl<EditReleaseTargetDatePage>(
            Arg(nameof(ReleaseId), releaseId),
            Arg(nameof(ReleaseTargetDateId), releaseTargetDateId)
        );

        protected override void CreateChildControls()
        {
            var release = this.ReleaseModel.Release;
            if (release == null)
                throw new System.Web.HttpException(404, "Release not found.");

            // An absent or unmatched id finds no target, which switches the page into create mode.
            var target = DB.Releases_GetReleaseTargetDates(release.Release_Id).FirstOrDefault(t => t.ReleaseTargetDate_Id == this.ReleaseTargetDateId);
            this.Title = (target == null ? "Create" : "Edit") + " Release Target Date";

            var txtName = new ValidatingTextBox { Required = true, MaxLength = 50, Text = target?.Target_Name };
            var txtStart = new DatePicker { Required = true, Value = target?.Start_Date };
            // When start and end are equal, the end box is left empty and shows "Same as start
            // date". This also happens for a new target, where both values are null.
            var txtEnd = new DatePicker { DefaultText = "Same as start date", Value = target?.Start_Date == target?.End_Date ? null : target?.End_Date };

            var btnSave = new PostBackButtonLink { InnerText = "Save Target Date" };
            btnSave.Click += (s, e) =>
            {
                // IsValid enforces the required name and start date before anything is saved.
                if (!this.IsValid)
                    return;

                // A comparison with a null value is false, so the separate null check is needed.
                // If the end is missing or earlier, the start date is saved as the end; for
                // example, start day 10 and end day 8 both save as day 10.
                DB.Releases_CreateOrUpdateReleaseTargetDate(release.Release_Id, txtName.Text, txtStart.Value, txtEnd.Value < txtStart.Value || txtEnd.Value == null ? txtStart.Value : txtEnd.Value, target?.ReleaseTargetDate_Id);
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new Privobex.Web.Controls.SlimFormField("Target name:", txtName),
                new Privobex.Web.Controls.SlimFormField("Start date:", txtStart),
                new Privobex.Web.Controls.SlimFormField("End date:", txtEnd),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
