/*
 * Shows a modal form that creates or edits a calendar and saves it through
 * Calendars_CreateOrUpdateCalendar. CreateChildControls loads the calendar for CalendarId and
 * works out whether the user holds the ManageCalendars task. It then calls CheckPermission up to
 * three times: against the stored calendar, against the preselected visibility, and in the save
 * handler against the posted values. A failed check has already added an error box, so the caller
 * just returns and no form is built.
 */
using System;
using System.Web;
using Privobex.BuildMaster.Calendars;
using Privobex.BuildMaster.Web.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using PrincipalPicker = Privobex.BuildMaster.Web.Controls.PrincipalPicker;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Calendars
{
    [PageTitle("Create Calendar")]
    [ModalPage]
    [CanonicalUrl("/calendars/edit")]
    internal sealed class EditCalendarPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Either argument may be null; type only decides the preselected visibility when no
        /// calendar is loaded.
        /// </summary>
        public static string BuildUrl(int? calendarId = null, CalendarType? type = null)
        {
            return HttpArgumentProvider.BuildUrl<EditCalendarPage>(
                SimplePageBase.Arg("CalendarId", calendarId),
                SimplePageBase.Arg("Type", type)
            );
        }

        [QueryStringArgument(IsOptional = true)]
        public int? CalendarId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public CalendarType? Type { get; set; }

        protected override void CreateChildControls()
        {
            var existing = Calendar.Create(this.CalendarId);

            // Computed once and shared by every CheckPermission call and by the visibility
            // section's Visible flag.
            bool canManage = WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ManageCalendars);

            if (existing != null)
            {
                // Set before the check so an error page still reads as an edit; replaced by a
                // title with the calendar's name once the check passes.
                this.Title = "Edit Calendar";
                // Checked against the stored type and owner, so without the task only a Personal
                // calendar owned by the user's own name opens.
                if (!this.CheckPermission(existing.Data.CalendarType_Code, existing.Data.Principal_Name, canManage))
                    return;

                this.Title = $"Edit {existing.Data.Calendar_Name} Calendar";
            }

            var txtName = new ValidatingTextBox()
            {
                Text = existing?.Data.Calendar_Name,
                Required = true
            };
            // The ID must stay "ddlCalendarType" because the script below selects it by that ID.
            // Preselection order: stored type, then the Type argument through
            // Calendar.ConvertType, then Personal.
            var ddlCalendarType = new SelectList(
                new SelectListItem("Personal", Privobex.BuildMaster.Data.Domains.CalendarTypes.Personal),
                new SelectListItem("Team", Privobex.BuildMaster.Data.Domains.CalendarTypes.Team),
                new SelectListItem("Global", Privobex.BuildMaster.Data.Domains.CalendarTypes.Global)
            )
            {
                ID = "ddlCalendarType",
                SelectedValue = existing?.Data.CalendarType_Code ?? Calendar.ConvertType(this.Type) ?? Privobex.BuildMaster.Data.Domains.CalendarTypes.Personal
            };

            // Uses the current user as principal, so a user without the task who asks for
            // Type=Team gets the error instead of the form.
            if (!this.CheckPermission(ddlCalendarType.SelectedValue, WebUserContext.UserInfo.Name, canManage))
                return;

            var txtUser = new PrincipalPicker()
            {
                SelectedPrincipal = existing?.Data.Principal_Name ?? WebUserContext.UserInfo.Name,
                PrincipalTypeFilter = Privobex.BuildMaster.Web.Controls.PrincipalPickerFilter.User
            };
            var txtGroup = new PrincipalPicker()
            {
                SelectedPrincipal = existing?.Data.Principal_Name,
                PrincipalTypeFilter = Privobex.BuildMaster.Web.Controls.PrincipalPickerFilter.Group
            };

            var btnSave = new PostBackButtonLink(
                "Save Calendar",
                () =>
                {
                    var type = ddlCalendarType.SelectedValue;
                    // Personal takes the user picker, with the current user's name as the second
                    // value given to AH.CoalesceString. Team takes the group picker. Any other
                    // type, such as Global, gets a null principal.
                    var principal = type == Privobex.BuildMaster.Data.Domains.CalendarTypes.Personal ? (AH.CoalesceString(txtUser.Value, WebUserContext.UserInfo.Name))
                        : type == Privobex.BuildMaster.Data.Domains.CalendarTypes.Team ? txtGroup.Value
                        : null;

                    // Repeated on postback because the posted type and principal can differ from
                    // those checked when the form was built.
                    if (!this.CheckPermission(type, principal, canManage))
                        return;

                    Privobex.BuildMaster.Data.DB.Calendars_CreateOrUpdateCalendar(
                        txtName.Text,
                        type,
                        principal,
                        this.CalendarId
                    );

                    this.CloseModalWindow();
                }
            );

            this.MainContent.Add(
                new SlimFormField("Name:", txtName),
                new Div(
                    new SlimFormField("Visibility:", ddlCalendarType),
                    new SlimFormField("User:", txtUser) { ID = "user-container" },
                    new SlimFormField("Team:", txtGroup) { ID = "team-container" },
                    new RenderJQueryDocReadyDelegator(
                        w =>
                        {
                            // Hides both principal fields, then shows the user field for 'P' or
                            // the team field for 'T', so Global shows neither. The trailing
                            // .change() applies this once on load. These literals have to match
                            // the values the list sends for Personal and Team.
                            w.Write(@"
$('#ddlCalendarType').change(function(){
    $('#user-container,#team-container').hide();    
    var val = $(this).val();
    if (val == 'P')
        $('#user-container').show();
    else if (val == 'T')
        $('#team-container').show();
}).change();
");
                        }
                    )
                )
                {
                    // Users without the task see only the name field.
                    Visible = canManage
                },
                new ActionButtonContainer(
                    btnSave, 
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Adds an error box and a close button to MainContent and returns false. Without
        /// canManage, a non-Personal type is refused first, then a principal other than the user's
        /// name. The anonymous rule applies to everyone, managers included.
        /// </summary>
        private bool CheckPermission(string type, string principal, bool canManage)
        {
            if (!canManage && type != Privobex.BuildMaster.Data.Domains.CalendarTypes.Personal)
            {
                this.MainContent.Add(
                    InfoBox.Error("You are not permitted to edit global or team calendars."),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
                return false;
            }
            else if (!canManage && principal != WebUserContext.UserInfo.Name)
            {
                this.MainContent.Add(
                    InfoBox.Error("You are not permitted to edit this calendar."),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
                return false;
            }
            else if (WebUserContext.UserInfo is AnonymousPrincipal)
            {
                this.MainContent.Add(
                    InfoBox.Error("You must log in to edit calendars."),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
                return false;
            }

            return true;
        }
    }
}
