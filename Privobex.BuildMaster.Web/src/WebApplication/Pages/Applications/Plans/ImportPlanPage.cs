/*
 * Serves a modal page that uploads a deployment plan file and imports it into one application
 * environment, replacing that environment's action groups and actions. CreateChildControls builds
 * the form and wires the Import button. The click handler reads the upload into a memory stream,
 * validates it, and reports errors or warnings in one shared info box that starts hidden. When
 * validation allows it, the same stream is rewound and handed to the import, and the modal closes
 * on success. The info box's visibility and type are read at the start of each click to decide
 * whether to stop or go on.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    using Plans = Privobex.BuildMaster.Util.Plans;

    [PageFree.ApplicationCanonicalUrl("/plans/import")]
    [ModalPage]
    [PageTitle("Import Deployment Plan")]
    [SecuredTaskRequired(SecuredTask.EditPlanStructure)]
    [Tag("deployment-plans")]
    internal sealed class ImportPlanPage : ApplicationPageBase, IScopedByEnvironment
    {
        public ImportPlanPage()
        {
        }

        public override ResourceVersion TargetClientResourceVersion
        {
            get
            {
                // Reports the client resource version this page targets, taken from the shared
                // versions list.
                return PrivobexLibCR.Versions.jq171;
            }
        }

        public static string BuildUrl(int applicationId, int environmentId)
        {
            // Builds this page's URL for an application and adds EnvironmentId as a query
            // argument, which the QueryStringArgument property below is filled from.
            return BuildBaseUrl<ImportPlanPage>(applicationId, Arg("EnvironmentId", environmentId));
        }

        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        /// <summary>
        /// Exposes the environment through the nullable interface member; because the page's own
        /// property is a plain int, this value is never null.
        /// </summary>
        int? IScopedByEnvironment.EnvironmentId { get { return this.EnvironmentId; } }

        protected override void CreateChildControls()
        {
            var ctlFile = new FileUpload();
            var validatorFileRequired = new StyledCustomValidator();
            // Server-side check that a file was chosen; with no file, IsValid is false, so the
            // click handler returns before reading any bytes.
            validatorFileRequired.ServerValidate += (s, e) => e.IsValid = ctlFile.HasFile;

            // Every message path in the click handler writes to this box, and each one clears its
            // children before adding new ones, so only the latest result is shown.
            var ctlValidationBox = new InfoBox { Visible = false };

            var ctlImport = new PostBackButtonLink
            {
                InnerText = "Import"
            };
            // Runs in two passes. The first click validates; if only warnings show, the box stays
            // visible, so the second click validates again and imports unless errors show. If
            // errors show, every later click stops at the check above.
            ctlImport.Click += (s, e) =>
                {
                    if (!IsValid || (ctlValidationBox.Visible && ctlValidationBox.BoxType == InfoBox.InfoBoxTypes.Error))
                        return;

                    try
                    {
                        // Wraps the uploaded bytes in a read-only stream that both validation and
                        // import read from.
                        var ms = new MemoryStream(ctlFile.FileBytes, false);

                        // Every click validates the uploaded file; warnings only stop the click
                        // when nothing has been reported yet.
                        var warningShown = ctlValidationBox.Visible;
                        {
                            // Materialized into a list so the level checks and filters below all
                            // work on the same set of messages.
                            var validationMessages = Plans.ValidateXml(this.ApplicationId, this.EnvironmentId, ms).ToList();
                            if (validationMessages.Any(m => m.Level == Plans.ValidationLevel.Error))
                            {
                                ctlValidationBox.BoxType = InfoBox.InfoBoxTypes.Error;
                                ctlValidationBox.Visible = true;
                                ctlValidationBox.Controls.Clear();

                                ctlValidationBox.Controls.Add(
                                    new P { InnerText = "Cannot import the deployment plan due to the following errors:" },
                                    new Ul(validationMessages
                                        .Where(m => m.Level == Plans.ValidationLevel.Error)
                                        .Select(m => new Li() { InnerText = m.Message }))
                                );
                                return;
                            }
                            else if (!warningShown && validationMessages.Any(m => m.Level == Plans.ValidationLevel.Warning))
                            {
                                ctlValidationBox.BoxType = InfoBox.InfoBoxTypes.Warning;
                                ctlValidationBox.Visible = true;
                                ctlValidationBox.Controls.Clear();

                                ctlValidationBox.Controls.Add(
                                    new P { InnerText = "Please review the following warning before importing the deployment plan:" },
                                    new Ul(validationMessages
                                        .Where(m => m.Level == Plans.ValidationLevel.Warning)
                                        .Select(m => new Li() { InnerText = m.Message }))
                                );
                                // Warnings do not block the import. Returning here makes the user
                                // confirm, and the still-visible warning box lets the next click
                                // go on to the import when validation finds no errors.
                                return;
                            }

                            // Validation has read through the stream, so it is rewound to the
                            // start; without this the import would begin at the end of the data.
                            ms.Position = 0;
                        }

                        // Import failures that arrive as an AggregateException list each inner
                        // exception's message as its own item, and the modal stays open.
                        try
                        {
                            Plans.ImportFromXml(this.ApplicationId, this.EnvironmentId, ms);
                        }
                        catch (AggregateException ex)
                        {
                            ctlValidationBox.BoxType = InfoBox.InfoBoxTypes.Error;
                            ctlValidationBox.Visible = true;
                            ctlValidationBox.Controls.Clear();

                            ctlValidationBox.Controls.Add(
                                new P { InnerText = "Cannot import the deployment plan due to the following errors:" },
                                new Ul(ex.InnerExceptions.Select(m => new Li { InnerText = m.Message }))
                            );

                            return;
                        }

                        // Reached only when validation found no errors, any warnings were already
                        // shown, and the import did not throw.
                        this.CloseModalWindow();
                    }
                    catch (Exception ex)
                    {
                        // Any other exception, whether from reading the upload, validating or
                        // importing, is shown as a single message in an error box instead of
                        // leaving the page.
                        ctlValidationBox.BoxType = InfoBox.InfoBoxTypes.Error;
                        ctlValidationBox.Visible = true;
                        ctlValidationBox.Controls.Clear();

                        ctlValidationBox.Controls.Add(
                            new P { InnerText = "There was an error trying to import the deployment plan:" },
                            new Ul(new Li() { InnerText = ex.Message })
                        );
                    }
                };

            // The validation box sits between the fixed warning and the form, so messages from the
            // click handler appear above the file field. The export link uses the same application
            // and environment ids, so the current plan can be saved first.
            this.MainContent.Add(
                new InfoBox(
                    InfoBox.InfoBoxTypes.Warning,
                    new P {
                        InnerText = "Importing a deployment plan will delete all action groups and actions for this environment, replacing them with the ones in the file."
                    },
                    new P("If you are importing an older plan, make sure to ", new A("export your current plan") { Href = ExportPlanHandler.BuildUrl(this.ApplicationId, this.EnvironmentId) }, " before proceeding.")
                ),
                ctlValidationBox,
                new FormFieldGroup(
                    "Deployment Plan",
                    "Select the plan to upload and import into the application.",
                    true,
                    new StandardFormField(
                            "Deployment Plan File:",
                            ctlFile,
                            validatorFileRequired
                    )

                ),
                new ActionButtonContainer(
                    ctlImport,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
