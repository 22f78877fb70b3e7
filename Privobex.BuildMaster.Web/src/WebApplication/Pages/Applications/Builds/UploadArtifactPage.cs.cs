/*
 * Lets a user upload a zip file as an artifact of one build, optionally tied to one of the
 * deployables of that build's application. The build is looked up from the BuildId query argument
 * through a lazy value that feeds both the application id exposed to the security check and the
 * form itself. On click, the handler checks that a file was chosen and that its name ends in .zip,
 * then creates an artifact stream and copies the upload into it. Any failure adds a message to a
 * hidden error box and leaves the modal open; success closes it.
 */
using System;
using System.IO;
using Privobex.Agents;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.UploadBuildArtifacts)]
    [CanonicalUrl("/builds/upload-build-artifact")]
    [PageTitle("Upload Artifact")]
    internal sealed class UploadArtifactPage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// Deferred because BuildId is still unset when the constructor runs; the lambda reads it
        /// only on the first Value access, and later accesses reuse the same result.
        /// </summary>
        private readonly Lazy<Builds_Slim> getBuild;

        public UploadArtifactPage()
        {
            this.getBuild = new Lazy<Builds_Slim>(() => DB.Builds_GetBuildSlimById(this.BuildId));
        }

        int? ISecuredByApplication.ApplicationId => this.getBuild.Value?.Application_Id;
        [QueryStringArgument]
        public int BuildId { get; set; }

        public static string BuildUrl(int buildId) => HttpArgumentProvider.BuildUrl<UploadArtifactPage>(Arg("BuildId", buildId));

        protected override void CreateChildControls()
        {
            var build = this.getBuild.Value;

            var txtName = new ValidatingTextBox()
            {
                Required = true
            };

            // The placeholder item is always present, so the list starts with a count of one.
            var ddlDeployable = new SelectList(new SelectListItem("Do not associate with a deployable", string.Empty));
            if (build.Application_Id != null)
            {
                ddlDeployable.Items.AddRange(
                    from d in DB.Applications_GetDeployables(build.Application_Id)
                    orderby d.Deployable_Name
                    select new SelectListItem(d.Deployable_Name, d.Deployable_Id.ToString())
                );
            }

            // A count above one means at least one real deployable. For example, a build with no
            // application, or an application with no deployables, leaves the count at 1 and hides
            // the field.
            bool showDeployable = ddlDeployable.Items.Count > 1;

            var ctlArtifact = new SimpleFileUpload();

            var uploadButton = new PostBackButtonLink()
            {
                InnerText = "Upload Artifact"
            };

            var ctlError = new InfoBox() { BoxType = InfoBoxType.Error, Visible = false };

            uploadButton.Click += (s, e) =>
            {
                // Each failed check adds a paragraph to the error box, shows it and returns early,
                // so the modal stays open with the message.
                if (string.IsNullOrEmpty(ctlArtifact.FileName))
                {
                    ctlError.Controls.Add(new P("No file was uploaded."));
                    ctlError.Visible = true;
                    return;
                }

                // Only the file name is checked, not the contents, and case is ignored, so
                // "BUILD.ZIP" passes.
                if (!ctlArtifact.FileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    ctlError.Controls.Add(new P("File is not a zip archive."));
                    ctlError.Visible = true;
                    return;
                }

                try
                {
                    // The deployable comes from parsing the selected value, so choosing the
                    // placeholder passes its empty value to AH.ParseInt.
                    var artifactContext = new SimpleBuildMasterContext(applicationId: build.Application_Id, deployableId: AH.ParseInt(ddlDeployable.SelectedValue), buildId: this.BuildId);
                    // The async create call is blocked on synchronously, and it is given the
                    // trimmed name and the upload's length. The using block disposes the stream
                    // once the copy finishes.
                    using (var artifactStream = Artifact.CreateArtifactAsync(artifactContext, txtName.Text.Trim(), ctlArtifact.UploadedFile.Length, false).GetAwaiter().GetResult())
                        ctlArtifact.UploadedFile.CopyTo(artifactStream);
                }
                catch (Exception ex)
                {
                    // Any exception from creating or copying is caught here, and only its message
                    // is shown to the user.
                    ctlError.Controls.Add(new P("There was an error uploading the zip file: " + ex.Message));
                    ctlError.Visible = true;
                    return;
                }

                // Reached only when the artifact was written without an exception.
                this.CloseModalWindow();
            };

            // The error box is added first so its messages appear above the form fields.
            this.MainContent.Add(

                ctlError,

                new SlimFormField("Deployable:", ddlDeployable)
                {
                    Visible = showDeployable
                },

                new SlimFormField("Artifact name:", txtName),

                new SlimFormField("File to upload:", ctlArtifact),

                new ActionButtonContainer(
                    uploadButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
