/*
 * A modal page that takes an uploaded XML deployment plan, checks it and imports it into the
 * current plan. All the work happens in the Import button's click handler. The file is first
 * validated: errors block the import, and warnings are shown while the import is held back. The
 * import then runs through UploadUtil.ImportFromXml, and the modal closes only if it succeeds. The
 * validation box's Visible and BoxType values, as read when the handler runs, decide whether a
 * click validates, imports or does nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using static Privobex.BuildMaster.Util.Plans;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [ModalPage(Height = 300, Width = 500)]
    [PageTitle("Import Deployment Plan")]
    [Tag("deployment-plans")]
    [CanonicalUrl("/plans/import")]
    internal sealed class ImportPlanPage : DeploymentPlanPageBase
    {
        /// <summary>
        /// Each of the three optional ids is passed as a named argument to the base URL builder for
        /// this page type.
        /// </summary>
        public static string BuildUrl(int? deploymentPlanId = null, int? workflowId = null, int? workflowStepSequence = null)
        {
            return BuildBaseUrl<ImportPlanPage>(Arg("DeploymentPlanId", deploymentPlanId), Arg("WorkflowId", workflowId), Arg("WorkflowStepSequence", workflowStepSequence));
        }

        protected override void CreateChildControls()
        {
            var ctlFile = new FileUpload();
            var ctlFileValidator = new Privobex.BuildMaster.Web.Controls.StyledCustomValidator();
            // The validator passes only when a file was posted, so an empty upload makes IsValid
            // false and the click handler returns at once.
            ctlFileValidator.ServerValidate += (s, e) => e.IsValid = ctlFile.HasFile;

            var ctlValidationBox = new InfoBox { Visible = false };
            var ctlImportButton = new PostBackButtonLink
            {
                InnerText = "Import"
            };
            ctlImportButton.Click += new EventHandler((s, e) =>
                {
                    // The handler stops if page validation failed or an error box is showing, so
                    // after errors are listed, further clicks do nothing while that box stays
                    // visible.
                    if (!this.IsValid || (ctlValidationBox.Visible && ctlValidationBox.BoxType == InfoBoxType.Error))
                        return;

                    try
                    {
                        // The uploaded bytes are wrapped in one read-only stream, which is read by
                        // validation and then read again by the import.
                        var fileStream = new MemoryStream(ctlFile.FileBytes, false);

                        // Validation runs only while no box is visible. For example, a first click
                        // that yields warnings shows the warning box and returns, and a second
                        // click finds it visible with the Warning type, so it skips validation and
                        // imports.
                        if (!ctlValidationBox.Visible)
                        {
                            var messages = UploadUtil.ValidateXml(fileStream).ToList();

                            // Errors take precedence: if any message is an error, only the error
                            // messages are listed and the warnings are not shown.
                            if (messages.Any(m => m.Level == ValidationLevel.Error))
                            {
                                ctlValidationBox.BoxType = InfoBoxType.Error;
                                ctlValidationBox.Visible = true;
                                ctlValidationBox.Controls.Clear();
                                ctlValidationBox.Controls.Add(
                                    new P("Cannot import the deployment plan due to the following errors:"),
                                    new Ul(
                                        from m in messages
                                        where m.Level == ValidationLevel.Error
                                        select new Li(m.Message)
                                    )
                                );
                                return;
                            }
                            else if (messages.Any(m => m.Level == ValidationLevel.Warning))
                            {
                                ctlValidationBox.BoxType = InfoBoxType.Warning;
                                ctlValidationBox.Visible = true;
                                ctlValidationBox.Controls.Clear();
                                ctlValidationBox.Controls.Add(
                                    new P("Please review the following warning before importing the deployment plan:"),
                                    new Ul(
                                        from m in messages
                                        where m.Level == ValidationLevel.Warning
                                        select new Li(m.Message)
                                    )
                                );
                                return;
                            }

                            // ValidateXml has read the stream, so it is rewound here; without this
                            // the import would start from wherever validation left off.
                            fileStream.Position = 0;
                        }

                        try
                        {
                            UploadUtil.ImportFromXml(this.DeploymentPlanId.Value, fileStream);
                        }
                        catch (AggregateException ex)
                        {
                            // An AggregateException is treated as a set of import problems, and
                            // each inner exception's message becomes one list item; any other
                            // exception falls through to the outer handler.
                            ctlValidationBox.BoxType = InfoBoxType.Error;
                            ctlValidationBox.Visible = true;
                            ctlValidationBox.Controls.Clear();
                            ctlValidationBox.Controls.Add(
                                new P("Cannot import the deployment plan due to the following errors:"),
                                new Ul(
                                    from m in ex.InnerExceptions
                                    select new Li(m.Message)
                                )
                            );
                            return;
                        }

                        // Reached only after a successful import, so a failed import leaves the
                        // modal open with its message.
                        this.CloseModalWindow();
                    }
                    catch (Exception ex)
                    {
                        // Catches any other failure from reading the upload, validating or
                        // importing, and shows its single message in the same box.
                        ctlValidationBox.BoxType = InfoBoxType.Error;
                        ctlValidationBox.Visible = true;
                        ctlValidationBox.Controls.Clear();
                        ctlValidationBox.Controls.Add(
                            new P("There was an error trying to import the deployment plan:"),
                            new Ul(new Li(ex.Message))
                        );
                    }
                });

            // The box that the click handler fills sits between the fixed overwrite warning and
            // the file field, so messages appear above the upload control.
            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Warning,
                    new P("Importing a deployment plan will delete all action groups and actions for this environment, replacing them with the ones in the file."),
                    new P("If you are importing an older plan, make sure to ", new A("export your current plan") { Href = "" }, " before proceeding.")
                ),
                ctlValidationBox,
                new SlimFormField((LiteralHtml)"File to import:", ctlFile, ctlFileValidator),
                new ActionButtonContainer(
                    ctlImportButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
