/*
 * Builds a modal page that edits the post-deployment event listener stored at EventIndex on a
 * named stage. The listener's runtime type picks an extension editor that is bound to the current
 * settings. Listeners derived from EmailEventListenerBase also get an address box, which only
 * users allowed ManageUsers can change. On save a new object of the same type receives the
 * editor's values and the parsed addresses, then replaces the entry at EventIndex before the
 * pipeline is saved and the modal closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Editors;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 450)]
    [CanonicalUrl("/pipelines/stage-step/event/listeners/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManagePipelines)]
    internal sealed class EditPrePostEventListenerPage : PipelineEditorPage
    {
        [QueryStringArgument]
        public string Stage { get; set; }
        /// <summary>
        /// Position in the stage's PostDeploymentEventListeners; this page only replaces an
        /// existing entry and never appends.
        /// </summary>
        [QueryStringArgument]
        public int EventIndex { get; set; }

        public static string BuildUrl(RaftItemId pipelineId, string stageName, int eventIndex)
        {
            return HttpArgumentProvider.BuildUrl<EditPrePostEventListenerPage>(
                Arg("PipelineId", pipelineId),
                Arg("Stage", stageName),
                Arg("EventIndex", eventIndex)
            );
        }

        protected override void CreateChildControls()
        {
            var cbIsActive = new SimpleCheckBox { Text = "Event listener is active" };
            // Starts read-only with the current user's email address as DefaultText; below it is
            // unlocked only for users allowed ManageUsers.
            var txtEmailAddresses = new ValidatingTextBox { DefaultText = WebUserContext.UserInfo.EmailAddress, ReadOnly = true };

            this.Title = "Edit Post Event Listener Steps";

            // The null-conditional call sends a missing pipeline and an unknown stage into the
            // same close path.
            var stage = this.WorkingPipeline?.Stages.TryGetStage(this.Stage);
            if (stage == null)
            {
                this.CloseModalWindow();
                return;
            }
            var listener = GetEventListener(stage, this.EventIndex);

            if (listener is EmailEventListenerBase emailEventListener)
            {
                // A null address list is shown as empty text; addresses are joined one per line to
                // match the split done on save.
                txtEmailAddresses.Text = string.Join(Environment.NewLine, emailEventListener.EmailAddresses ?? new string[0]);
            }

            // Users without ManageUsers keep a single-line read-only box, so they can see the
            // recipients but not edit them.
            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageUsers))
            {
                txtEmailAddresses.TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine;
                txtEmailAddresses.Rows = 3;
                txtEmailAddresses.ReadOnly = false;
            }

            // The editor is chosen by the listener's runtime type and bound so its fields show the
            // current settings.
            var editor = EventListenerEditor.GetEditor(listener.GetType());
            editor.BindToInstance(listener);

            this.MainContent.Add(
                new SimpleHtml.P(listener.GetType().GetCustomAttribute<DescriptionAttribute>().Description),
                new SlimFormField("Email addresses:", txtEmailAddresses)
                {
                    HelpText = "Enter one email per line.",
                    Visible = listener is EmailEventListenerBase
                },
                editor.EditorControl,
                new ActionButtonContainer(
                    new PostBackButtonLink(
                        "Save Event Listener",
                        () =>
                        {
                            // The loaded listener object is left as it is; a fresh instance of the
                            // same type receives the editor's values and then takes its slot in
                            // the list.
                            var instance = (EventListenerBase)Activator.CreateInstance(listener.GetType());
                            editor.WriteToInstance(instance);
                            if (instance is EmailEventListenerBase emailListener)
                            {
                                // Stripping carriage returns lets both CRLF and LF input split on
                                // newlines, and blank lines are dropped, so "a@x\r\n\r\nb@x"
                                // yields two addresses.
                                emailListener.EmailAddresses = txtEmailAddresses.Text.Replace("\r", string.Empty).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            }

                            stage.PostDeploymentEventListeners[this.EventIndex] = instance;

                            this.SaveWorkingPipelineAndClose();
                        }
                    ),
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Returns null only for a null index; otherwise the index goes straight to the list
        /// indexer.
        /// </summary>
        private static EventListenerBase GetEventListener(PipelineStage stage, int? index = null)
        {
            if (!index.HasValue)
                return null;

            return stage.PostDeploymentEventListeners[index.Value];
        }
    }
}
