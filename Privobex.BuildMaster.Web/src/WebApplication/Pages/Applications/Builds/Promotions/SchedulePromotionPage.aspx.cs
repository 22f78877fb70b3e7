/*
 * Shows a modal form for scheduling the promotion of one build, named by application, release and
 * build number in the query string, to a pipeline stage. CreateChildControls looks up the build
 * and builds the form: date and time pickers, a two-choice radio list, a submit button and a
 * client script that shows the pickers only for the timed choice. On submit the handler works out
 * the promotion time from the chosen option, stores the schedule through the data layer in UTC and
 * closes the modal.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using DatePicker = Privobex.BuildMaster.Web.Controls.DatePicker;
using Layout = Privobex.Web.Controls.Layout;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.Promotions
{
    [ModalPage]
    [PageTitle("Schedule Build Promotion")]
    [CanonicalUrl("/builds/promote/schedule")]
    [SecuredTaskRequired(BuildMasterSecuredTask.BuildPromote)]
    [Tag("builds")]
    [Tag("promotions")]
    internal sealed partial class SchedulePromotionPage : BuildMasterPage, IScopedByApplication
    {
        [QueryStringArgument]
        public int ApplicationId { get; set; }
        [QueryStringArgument]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument]
        public string BuildNumber { get; set; }
        [QueryStringArgument]
        public string PipelineStage { get; set; }

        /// <summary>
        /// Exposes the application id to the IScopedByApplication interface as a nullable value.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.ApplicationId;

        public static string BuildUrl(int applicationId, string releaseNumber, string buildNumber, string pipelineStage)
        {
            // Argument names match the query-string properties above, so the link fills them when
            // the page loads.
            return HttpArgumentProvider.BuildUrl<SchedulePromotionPage>(
                Arg("ApplicationId", applicationId), 
                Arg("ReleaseNumber", releaseNumber),
                Arg("BuildNumber", buildNumber), 
                Arg("PipelineStage", pipelineStage)
            );
        }

        /// <summary>
        /// The build is fetched once here and captured by the click handler below, which reads its
        /// Build_Id.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The build is looked up before any controls are built; the promotion is scheduled for it.
            var build = DB.Builds_GetBuild(ApplicationId, this.ReleaseNumber, this.BuildNumber);

            // Both pickers start at the server's local current date and time of day.
            var txtPromotionDate = new DatePicker
            {
                Value = DateTime.Now
            };
            var txtPromotionTime = new TimePicker
            {
                TimeFromMidnight = DateTime.Now.TimeOfDay
            };
            // The values "1" and "2" are what both the click handler and the client script compare
            // against.
            var ddlOptions = new System.Web.UI.WebControls.RadioButtonList
            {
                Items =
                {
                    new System.Web.UI.WebControls.ListItem(
                        "Immediately when all approval requirements are met", "1"
                    )
                    {
                        // Immediate promotion is the default choice, so the date pickers start
                        // hidden.
                        Selected = true
                    },
                    new System.Web.UI.WebControls.ListItem(
                        "Once all approval requirements are met and the specified date and time have passed...", "2"
                    )
                }
            };

            var btnSchedulePromotion = new PostBackButtonLink
            {
                InnerText = "Schedule Promotion"
            };

            btnSchedulePromotion.Click += (s, e) =>
            {
                // Option "1" uses the current UTC time, meaning the promotion is due as soon as
                // approvals allow.
                DateTime? promotionDateTime = DateTime.UtcNow;

                if (ddlOptions.SelectedValue == "2")
                {
                    // Adds the picked time of day to the picked date; for example 2:30 PM on a
                    // chosen day becomes that day at 14:30 in the picker's clock.
                    promotionDateTime = txtPromotionDate.Value + txtPromotionTime.TimeFromMidnight;
                }

                // ToUniversalTime leaves a Utc-kind value such as UtcNow unchanged and converts a
                // Local or Unspecified value from the server's time zone.
                DB.Promotions_SchedulePromotion(build.Build_Id, PipelineStage, promotionDateTime.Value.ToUniversalTime());
                this.CloseModalWindow(false);
            };

            // A fixed ID gives a known ClientID for the script below to target.
            var ctlDateContainer = new SimpleHtml.Div(
                new SlimFormField("Date:", txtPromotionDate),
                new SlimFormField("Time:", txtPromotionTime)
            )
            {
                ID = "ctlDateContainer"
            };

            // The script hides the date container when a radio button with value '1' is checked
            // and shows it otherwise; the trailing .change() runs this once on page load so the
            // initial state matches the selection. The selector matches every radio input on the
            // page.
            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Information,
                    new SimpleHtml.P("Note that scheduled promotions will only occur if all approval requirements are met for the next environment.")
                ),
                new SlimFormField("Schedule options:", ddlOptions),
                ctlDateContainer,
                new Layout.ActionButtonContainer(
                    btnSchedulePromotion,
                    new CloseModalButtonLink()
                ),
                new RenderJQueryDocReadyDelegator(w => w.Write(@"
$('input[type=radio]').change(function(){
    if ($(this).is(':checked')) {
        if ($(this).val() == '1') {
            $('#" + ctlDateContainer.ClientID + @"').hide();
        } else {
            $('#" + ctlDateContainer.ClientID + @"').show();
        }
    }
}).change();
"))
            );
        }
    }
}
