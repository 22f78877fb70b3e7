/*
 * A modal administration page, open only to users allowed the ManageApplications task, that
 * uploads a zip file as a build artifact for the application, release and build named in the query
 * string. CreateChildControls builds a form with a deployable list, a name box and a file picker.
 * On submit, the handler checks that a non-empty file was posted, builds an ArtifactIdentifier
 * from the query values and the form, and passes the posted stream to ArtifactBuilder.ImportZip.
 * Failures are written into an error box that starts hidden and is then shown; success closes the
 * modal window.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using W = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AdminEdit
{
    [ModalPage]
    [CanonicalUrl("/administration/edit/upload-build-artifact")]
    [PageTitle("Upload Build Artifact")]
    [Tag("configuration")]
    [SecuredTaskRequired(SecuredTask.ManageApplications)]
    internal sealed class UploadArtifactPage : BuildMasterPage
    {
        [QueryStringArgument]
        public int ApplicationId { get; set; }

        [QueryStringArgument]
        public string ReleaseNumber { get; set; }

        [QueryStringArgument]
        public string BuildNumber { get; set; }

        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<UploadArtifactPage>();
        /// <summary>
        /// The argument names are the same as the names of the three query-string properties above.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber, string buildNumber) => BuildBaseUrl<UploadArtifactPage>(Arg("ApplicationId", applicationId), Arg("ReleaseNumber", releaseNumber), Arg("BuildNumber", buildNumber));

        protected override void CreateChildControls()
        {
            var txtName = new ValidatingTextBox { Required = true };
            // The "(all deployables)" entry has an empty-string value and stays first, ahead of
            // the sorted deployables.
            var ddlDeployable = new DropDownList
            {
                Items = { new ListItem("(all deployables)", string.Empty) }
            };
            // Each item's value is the deployable id as text, which AH.ParseInt reads back when
            // the form is submitted.
            ddlDeployable.Items.AddRange(
                DB.Applications_GetDeployables(this.ApplicationId).OrderBy(d => d.Deployable_Name).Select(d =>
                    new ListItem(d.Deployable_Name, d.Deployable_Id.ToString())
                ).ToArray()
            );

            var ctlArtifact = new FileUpload();

            var btnSubmit = new PostBackButtonLink
            {
                InnerText = "Upload Artifact"
            };
            var ctlError = new InfoBox
            {
                BoxType = InfoBoxType.Error,
                Visible = false
            };

            btnSubmit.Click += (s, e) =>
            {
                // A missing file and a zero-byte file are both rejected here, and returning leaves
                // the form open.
                if (!ctlArtifact.HasFile || ctlArtifact.FileBytes.Length == 0)
                {
                    ctlError.Controls.Add(new P("No file was uploaded, or the file was empty."));
                    ctlError.Visible = true;
                    return;
                }

                var artifact = new ArtifactIdentifier(this.ApplicationId, this.ReleaseNumber, this.BuildNumber, AH.ParseInt(ddlDeployable.SelectedValue), txtName.Text);
                try
                {
                    ArtifactBuilder.ImportZip(artifact, ctlArtifact.PostedFile.InputStream);
                }
                catch (Exception ex)
                {
                    // Any exception from the import shows its message, and returning keeps the
                    // modal open.
                    ctlError.Controls.Add(new P("There was an error uploading the zip file: " + ex.Message));
                    ctlError.Visible = true;
                    return;
                }

                // Reached only when ImportZip returned without throwing.
                this.CloseModalWindow();
            };

            // The error box is added first, so it comes before the form fields.
            this.MainContent.Add(
                ctlError,
                new SlimFormField("Deployable:", ddlDeployable),
                new SlimFormField("Artifact name:", txtName),
                new SlimFormField("File to upload:", ctlArtifact),
                new ActionButtonContainer(
                    btnSubmit,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
