/*
 * Renders a modal form that creates or edits an event listener and saves it. When a listener type
 * arrives in the query string, a fresh instance of that type is edited; otherwise the stored
 * listener named by EventListenerId is rebuilt from its persisted XML, along with its application,
 * application-group and stage filters. A type-specific editor binds to that instance. On save, the
 * editor writes into a brand-new instance, which is serialized and stored together with the filter
 * selections flattened into delimited strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Web.UI.WebControls;
using System.Reflection;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Web.Security;
using Privobex.Serialization;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.EventListeners
{
    [ModalPage(Height = 600, Width = 800)]
    [PageTitle("Event Listeners")]
    [CanonicalUrl("/event/listeners/edit")]
    internal sealed class CreateOrEditEventListenerPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Set when editing an existing listener, and passed straight through to the save call
        /// together with the new configuration.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? EventListenerId { get; set; }
        /// <summary>
        /// Set when creating; whether it is present is what switches CreateChildControls between
        /// create and edit mode.
        /// </summary>
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type EventListenerType { get; set; }

        public static string BuildUrl(int eventListenerId)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditEventListenerPage>(
                Arg("EventListenerId", eventListenerId)
            );
        }
        /// <summary>
        /// Each overload sets only one of the two query arguments, so the page can tell which mode
        /// to use.
        /// </summary>
        public static string BuildUrl(Type eventListenerType)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditEventListenerPage>(
                Arg("EventListenerType", eventListenerType)
            );
        }

        protected override void CreateChildControls()
        {
            EventListenerBase listener;

            // A type argument takes precedence over an id: if both are supplied, the page creates.
            this.Title = this.EventListenerType != null ? "Create Event Listener" : "Edit Event Listener";

            var chkActive = new SimpleCheckBox
            {
                Text = "Event listener is active"
            };
            // Starts read-only with the current user's address as its default text, and is
            // unlocked below only for users with the manage task.
            var txtEmailAddresses = new ValidatingTextBox
            {
                DefaultText = WebUserContext.UserInfo.EmailAddress,
                ReadOnly = true
            };
            // Tag creation is off, so only existing application names can be chosen; the save step
            // maps these names back to ids.
            var txtApplications = new TagTextBox
            {
                DefaultText = "all applications",
                Tags = ApplicationCache.GetApplications(false).Select(a => a.Application_Name),
                AllowTagCreation = false
            };
            // The groups are fetched once and reused to fill the tags, to turn stored ids into
            // names here, and to turn names back into ids on save.
            var groups = DB.ApplicationGroups_GetApplicationGroups();
            var txtApplicationGroups = new TagTextBox
            {
                DefaultText = "all application groups",
                Tags = groups.Select(a => a.ApplicationGroup_Name),
                AllowTagCreation = false
            };
            // Stages are free text because tag creation is allowed, and they are saved by name
            // rather than by id.
            var txtStages = new TagTextBox
            {
                DefaultText = "all stages",
                AllowTagCreation = true
            };
            
            if (this.EventListenerType != null)
            {
                // The cast throws if the requested type does not derive from EventListenerBase.
                listener = (EventListenerBase)Activator.CreateInstance(this.EventListenerType);
            }
            else
            {
                // Returns the listener row plus its filter rows; the First call below throws if no
                // listener matches the id.
                var eventListenerJoinedData = DB.EventListeners_GetEventListener(this.EventListenerId);

                var eventListenerData = eventListenerJoinedData.EventListeners.First();
                // The stored XML restores the whole listener object, including subtype settings
                // such as email addresses.
                listener = (EventListenerBase)Persistence.DeserializeFromPersistedObjectXml(eventListenerData.EventListener_Configuration);

                chkActive.Checked = eventListenerData.Active_Indicator;

                var emailListener = listener as EmailEventListenerBase;
                // Stored addresses are shown one per line, matching the line split used on save; a
                // null list shows as an empty box.
                if (emailListener != null) txtEmailAddresses.Text = string.Join(Environment.NewLine, emailListener.EmailAddresses ?? new string[0]);

                // The stored application ids are converted to names, because the tag box works
                // with names.
                txtApplications.SelectedTags.AddRange(
                    eventListenerJoinedData.EventListenerApplications
                    .Select(a => ApplicationCache.GetApplication(a.Application_Id).Application_Name)
                );

                // First throws if a stored group id is no longer among the fetched groups.
                txtApplicationGroups.SelectedTags.AddRange(
                    eventListenerJoinedData.EventListenerApplicationGroups
                    .Select(g => groups.First(g2 => g2.ApplicationGroup_Id == g.ApplicationGroup_Id).ApplicationGroup_Name)
                );

                txtStages.SelectedTags.AddRange(
                   eventListenerJoinedData.EventListenerStages
                   .Select(s => s.PipelineStage_Name)
               );
            }

            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ServersAndEnvironments_Manage))
            {
                txtEmailAddresses.TextMode = TextBoxMode.MultiLine;
                txtEmailAddresses.Rows = 3;
                txtEmailAddresses.ReadOnly = false;
            }

            // The editor is chosen by the concrete runtime type, and BindToInstance fills its
            // fields from the listener, whether it is new or deserialized.
            var editor = EventListenerEditor.GetEditor(listener.GetType());
            editor.BindToInstance(listener);

            // A type with no properties attribute is treated as needing the manage task; this
            // check runs in both modes, after the instance is built.
            var props = ReflectionExtensions.GetCustomAttribute<EventListenerPropertiesAttribute>(listener.GetType());
            if (props == null || props.RequiresManageAllPrivileges)
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ServersAndEnvironments_Manage);

            // Each listener type is expected to carry a DescriptionAttribute, whose text is used
            // both as the intro paragraph and as the name saved below.
            this.MainContent.Add(
                new P(AhReflection.GetCustomAttribute<DescriptionAttribute>(listener.GetType()).Description),
                new SlimFormField(
                    "Applications filter:",
                    txtApplications
                ),
                new SlimFormField(
                    "Application groups filter:",
                    txtApplicationGroups
                ),
                new SlimFormField(
                    "Pipeline stages filter:",
                    txtStages
                ),
                new SlimFormField("Email addresses:", txtEmailAddresses)
                {
                    HelpText = "Enter one email per line.",
                    Visible = listener is EmailEventListenerBase
                },
                editor.EditorControl,
                new SlimFormField("Active:", chkActive),
                new ActionButtonContainer(
                            new PostBackButtonLink(
                                "Save Event Listener",
                                () =>
                                {
                                    // A new instance is built instead of reusing the bound one, so
                                    // the saved configuration holds only what the editor writes
                                    // plus the addresses set below.
                                    var newListener = (EventListenerBase)Activator.CreateInstance(listener.GetType());
                                    editor.WriteToInstance(newListener);

                                    var emailListener = newListener as EmailEventListenerBase;
                                    // The text is split on both CRLF and LF, so either line ending
                                    // yields separate entries; with StringSplitOptions.None, blank
                                    // lines stay in the list as empty strings.
                                    if (emailListener != null)
                                        emailListener.EmailAddresses = txtEmailAddresses.Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                                    // Event types and the application and group ids are joined
                                    // with commas, so applications 3 and 7 become "3,7". Stage
                                    // names are joined with "|||", the same separator passed as
                                    // the next argument, so "Integration" and "Production" become
                                    // "Integration|||Production". An empty selection gives an
                                    // empty string.
                                    DB.EventListeners_CreateOrUpdateEventListener(
                                        AhReflection.GetCustomAttribute<DescriptionAttribute>(listener.GetType()).Description,
                                        Persistence.SerializeToPersistedObjectXml(newListener),
                                        WebUserContext.UserInfo.Name,
                                        chkActive.Checked,
                                        string.Join(",", newListener.GetEventTypes()),
                                        string.Join(",", txtApplications.SelectedTags.Select(a => ApplicationCache.GetApplication(a).Application_Id)),
                                        string.Join(",", txtApplicationGroups.SelectedTags.Select(g => groups.First(g2 => g2.ApplicationGroup_Name == g).ApplicationGroup_Id)),
                                        string.Join("|||", txtStages.SelectedTags),
                                        "|||",
                                        this.EventListenerId
                                    );

                                    // Runs only after the save call returns; if the save throws,
                                    // the modal stays open.
                                    this.CloseModalWindow();
                                }
                            ),
                            new CloseModalButtonLink()
                        )
            );

        }

        /// <summary>
        /// Rejects only missing or anonymous users; the task-based checks happen in
        /// CreateChildControls.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            var user = WebUserContext.UserInfo;

            if (user == null || user == UserDirectory.AnonymousUser)
                throw new System.Security.SecurityException("You must be logged in to view this page.");
        }
    }
}
