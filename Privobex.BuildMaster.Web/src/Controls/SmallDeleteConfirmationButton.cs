/*
 * Renders a delete link that opens a hidden confirmation dialog in the browser; the dialog's
 * Delete button posts back to run the supplied delete action. CreateChildControls builds the
 * opener link, the hidden warning box with Delete and Cancel buttons, and an inline jQuery script
 * that binds the opener and Cancel by their client IDs. OnPreRender adds the modal script resource
 * that this script relies on. When a task is set and the user may not perform it, nothing is
 * rendered.
 */
using System;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SmallDeleteConfirmationButton : Control, INamingContainer
    {
        public SmallDeleteConfirmationButton()
        {
            this.ModalTitle = "Delete Confirmation";
            this.WarningText = "Are you sure you want to delete this item?";
            this.ButtonText = "Delete";
            this.RefreshOnClose = true;
        }

        public string ModalTitle { get; set; }
        /// <summary>
        /// Only WarningHtml is stored. Setting the text HTML-encodes it so plain text shows
        /// literally, and reading it decodes the stored value back.
        /// </summary>
        public string WarningText
        {
            get { return HttpUtility.HtmlDecode(this.WarningHtml); }
            set { this.WarningHtml = HttpUtility.HtmlEncode(value); }
        }
        public string WarningHtml { get; set; }
        public string ButtonText { get; set; }
        public Action DeleteDelegate { get; set; }
        public BuildMasterSecuredTask? Task { get; set; }

        public int? ApplicationId { get; set; }
        public int? EnvironmentId { get; set; }
        public int? ApplicationGroupId { get; set; }
        public bool RefreshOnClose { get; set; }

        protected override void CreateChildControls()
        {
            // This check runs before the visibility check, so missing texts throw even for a
            // hidden control.
            if (this.ModalTitle == null || this.WarningText == null || this.ButtonText == null)
                throw new InvalidOperationException("Text values must be set.");

            if (!this.Visible)
                return;

            // A denied task leaves the control with no children, so neither the link nor the
            // dialog appears.
            if (this.Task != null && !WebUserContext.CanPerformTask(this.Task.Value, applicationGroupId: this.ApplicationGroupId, applicationId: this.ApplicationId, environmentId: this.EnvironmentId))
                return;

            var btnDelete = new PostBackButtonLink(this.ButtonText, () => {
                this.DeleteDelegate?.Invoke();
                if (this.RefreshOnClose)
                {
                    // Redirects to the same raw URL, query string included, so the page is
                    // requested afresh after the delete runs.
                    this.Page.Response.RedirectAndCompleteRequest(this.Page.Request.RawUrl);
                }
            })
            {
                Class = "button solid red"
            };
            var btnCancel = new ButtonLink
            {
                IsIdRequired = true,
                InnerText = "Cancel",
                Class = "button underlined"
            };

            var ctlModal = new Div(
                InfoBox.Warning(
                    new P
                    {
                        InnerHtml = this.WarningHtml
                    }
                ),
                new ActionButtonContainer(
                    btnDelete,
                    btnCancel
                )
            )
            {
                // Stays hidden until the script turns it into a jQuery UI dialog. IsIdRequired
                // gives it the ClientID the script uses to find it.
                Style = "display: none;",
                IsIdRequired = true
            };

            var btnOpener = new A
            {
                IsIdRequired = true,
                Class = "SmallDeleteButton"
            };

            this.Controls.Add(
                btnOpener,
                ctlModal,
                new RenderJQueryDocReadyDelegator(
                    w => {
                        // The Cancel handler is bound in the dialog's create callback. jQuery UI
                        // runs that callback only when the dialog is first built, so reopening the
                        // dialog adds no duplicate handlers.
                        w.Write(
@"
$('#" + btnOpener.ClientID + @"').click(function(){
    $('#" + ctlModal.ClientID + @"').dialog({ 
        modal: true, 
        title: '" + this.ModalTitle + @"', 
        width: 'auto', 
        height: 'auto', 
        resizable: false,
        create: function() { 
            $('#" + btnCancel.ClientID + @"').click(function(){ 
                $('#" + ctlModal.ClientID + @"').dialog('close'); 
            }); 
        } 
    });
});"
                        );
                    }
                )
            );
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.IncludeClientResourceInPage(ControlResources.inedobm_modalize);
        }
    }
}
