/*
 * Shows a modal form that adds a view to a calendar or edits one of its views, picked by
 * ViewIndex. A view pairs a name and colors with a scope of application, pipeline, stage and
 * environment, plus a set of item types held as flags. On save the handler fills either a new View
 * or the loaded one. It serializes the view with Persistence.SerializeToPersistedObjectXml and
 * passes the XML, the calendar ID and view.Id to CalendarViews_CreateOrUpdateCalendarView.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Calendars;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
using ApplicationPicker = Privobex.BuildMaster.Web.WebApplication.Controls.ApplicationPicker;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Calendars
{
    [PageTitle("Create Calendar View")]
    [ModalPage(Height = 600, Width = 800)]
    [CanonicalUrl("/calendars/views/edit")]
    internal sealed class EditCalendarViewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// viewIndex is a position in the calendar's Views list, not a view ID; null gives an empty
        /// form for a new view.
        /// </summary>
        public static string BuildUrl(int calendarId, int? viewIndex = null)
        {
            return HttpArgumentProvider.BuildUrl<EditCalendarViewPage>(
                SimplePageBase.Arg("CalendarId", calendarId),
                SimplePageBase.Arg("ViewIndex", viewIndex)
            );
        }

        [QueryStringArgument]
        public int CalendarId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ViewIndex { get; set; }

        protected override void CreateChildControls()
        {
            var calendar = Calendar.Create(this.CalendarId);
            // Lookup failures become HTTP errors, not inline messages: 404 when no calendar is
            // found, 403 when IsManangeableByUser rejects the current user.
            if (calendar == null)
                throw new HttpException(404, "Calendar not found.");
            if (!calendar.IsManangeableByUser(Privobex.Security.UserContext.Current))
                throw new HttpException(403, "You are not permitted to manage this calendar.");

            // Stays null when creating; every control below reads it with ?. so that case yields
            // empty defaults.
            var view = this.ViewIndex == null ? null : calendar.Views[this.ViewIndex.Value];

            var txtName = new ValidatingTextBox()
            {
                Required = true,
                Text = view?.Name
            };
            var ddlApplication = new ApplicationPicker(false)
            {
                SelectedApplicationId = view?.Scope.ApplicationId
            };
            // The first option has an empty value and stands for no application filter.
            ddlApplication.Items.Insert(0, new SelectListItem("all applications", ""));

            // Blank pipeline and stage text means no filter; the save handler turns empty strings
            // into null.
            var txtPipeline = new ValidatingTextBox()
            {
                Text = view?.Scope.PipelineName,
                DefaultText = "all pipelines"
            };
            var txtPipelineStage = new ValidatingTextBox()
            {
                Text = view?.Scope.PipelineStageName,
                DefaultText = "all pipeline stages"
            };
            // Selects the environment already in the view's scope. A null view or null
            // EnvironmentId matches none, which leaves the "all environments" option inserted
            // next.
            var ddlEnvs = new SelectList(
                from e in DB.Environments_GetEnvironments()
                select new SelectListItem(
                    e.Environment_Name,
                    e.Environment_Id.ToString(),
                    view?.Scope.EnvironmentId == e.Environment_Id
                )
            );
            // Placed at position 0 with an empty value, which is the SelectedValue that gets
            // parsed at save time when no environment is chosen.
            ddlEnvs.Items.Insert(0, new SelectListItem("all environments", ""));

            var txtBackgroundColor = new ColorPicker() { Text = view?.BackgroundColor };
            var txtForegroundColor = new ColorPicker() { Text = view?.ForegroundColor, DefaultText = "Automatic" };

            var ctlViewItems = new ViewItemsPicker(view?.ItemType);

            var btnSave = new PostBackButtonLink(
                "Save View",
                () =>
                {
                    // Only a new view gets a fresh View; an existing one is the instance taken
                    // from calendar.Views and is changed in place before serializing.
                    if (view == null)
                        view = new View();

                    view.Name = txtName.Text;
                    // Empty strings from the pickers and text boxes are stored as null, not as "".
                    view.BackgroundColor = txtBackgroundColor.Text.NullIf(string.Empty);
                    view.ForegroundColor = txtForegroundColor.Text.NullIf(string.Empty);

                    view.Scope.ApplicationId = ddlApplication.SelectedApplicationId;
                    view.Scope.PipelineName = txtPipeline.Text.NullIf(string.Empty);
                    view.Scope.PipelineStageName = txtPipelineStage.Text.NullIf(string.Empty);
                    view.Scope.EnvironmentId = ddlEnvs.SelectedValue.ParseInt();

                    view.ItemType = ctlViewItems.Value;

                    DB.CalendarViews_CreateOrUpdateCalendarView(
                        this.CalendarId,
                        Persistence.SerializeToPersistedObjectXml(view),
                        view.Id
                    );

                    this.CloseModalWindow();
                }
            );

            this.MainContent.Add(
                new SlimFormField("Name:", txtName),
                new SlimFormField("Application:", ddlApplication),
                new SlimFormField("Pipeline:", txtPipeline),
                new SlimFormField("Pipeline stage:", txtPipelineStage),
                new SlimFormField("Environments:", ddlEnvs),
                new SlimFormField("Background color:", txtBackgroundColor),
                new SlimFormField("Foreground color:", txtForegroundColor),
                new SlimFormField("Items in view:", ctlViewItems),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Four check boxes, one per ViewItemType flag, whose combined state is read and written as
        /// a single flags value.
        /// </summary>
        private sealed class ViewItemsPicker : SimpleVirtualCompositeControl
        {
            private System.Collections.Generic.Dictionary<BuildMaster.Calendars.Filters.ViewItemType, SimpleCheckBox> items = new System.Collections.Generic.Dictionary<BuildMaster.Calendars.Filters.ViewItemType, SimpleCheckBox>
            {
                { BuildMaster.Calendars.Filters.ViewItemType.Deployments, new SimpleCheckBox { Text = "Past deployments" } },
                { BuildMaster.Calendars.Filters.ViewItemType.ScheduledDeployments, new SimpleCheckBox { Text = "Scheduled deployments" } },
                { BuildMaster.Calendars.Filters.ViewItemType.DeploymentWindows, new SimpleCheckBox { Text = "Gate deployment windows" } },
                { BuildMaster.Calendars.Filters.ViewItemType.ReleaseTargetDates, new SimpleCheckBox { Text = "Release target dates" } }
            };

            /// <summary>
            /// Adds each check box in its own Div, in the dictionary's enumeration order, then
            /// applies the initial selection. A null selection passes the enum's default value.
            /// </summary>
            public ViewItemsPicker(BuildMaster.Calendars.Filters.ViewItemType? selected)
            {
                foreach (var chk in this.items.Values)
                    this.Controls.Add(new Div(chk));

                this.Value = selected.GetValueOrDefault();
            }

            public BuildMaster.Calendars.Filters.ViewItemType Value
            {
                get
                {
                    // ORs together the key of every checked box, starting from None. With
                    // Deployments and ReleaseTargetDates checked the result is Deployments |
                    // ReleaseTargetDates; with none checked it is None.
                    return this.items.Aggregate(
                        BuildMaster.Calendars.Filters.ViewItemType.None,
                        (a, p) => p.Value.Checked ? (a | p.Key) : a
                    );
                }
                set
                {
                    // Checks each box whose flag shares a bit with value. It never unchecks a box,
                    // and here it runs only from the constructor on fresh boxes.
                    foreach (var i in this.items)
                        if ((value & i.Key) != BuildMaster.Calendars.Filters.ViewItemType.None)
                            i.Value.Checked = true;
                }
            }
        }
    }
}
