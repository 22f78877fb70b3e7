/*
 * Lets a user edit infrastructure JSON, prefilled with the current infrastructure, and queue an
 * import of it as a manual execution. On Import, the editor text is deserialized with
 * Newtonsoft.Json and checked by ValidateForImport, and any exception is shown in the error box,
 * which stops the import. A valid model is written back out to UTF-8 bytes and placed, with the
 * three option checkboxes, in an ImportInfrastructureExecution. That execution is persisted as
 * XML, the dispatcher is started, and the modal closes onto the execution's progress page. All
 * options start checked, so an import left at its defaults is a dry run that mirrors and includes
 * variables.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Infrastructure
{
    [ModalPage(Width = 720, Height = 575)]
    [PageTitle("Import Infrastructure")]
    [CanonicalUrl("/administration/infrastructure/import")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageInfrastructure)]
    internal sealed class ImportInfrastructurePage : BuildMasterSimplePage
    {
        public static new string BuildUrl() => HttpArgumentProvider.BuildUrl<ImportInfrastructurePage>();

        protected override void CreateChildControls()
        {
            // Prefilling with the current data gives the user a complete document to edit rather
            // than one written from scratch.
            var reader = DB.Infrastructure_GetInfrastructure();
            var exportObj = new AllInfrastructureJsonModel(reader);
            var text = exportObj.ToString();

            var txtInfrastructure = new SimpleCodeEditor
            {
                Text = text,
                Mode = "json",
                Width = Unit.Percentage(100),
                Height = 400
            };

            // Maps to Mirror on the execution; the label says infrastructure absent from the JSON
            // gets deleted.
            var chkMirror = new SimpleCheckBox
            {
                Text = "Delete missing infrastructure",
                Checked = true
            };
            var chkDryRun = new SimpleCheckBox
            {
                Text = "Dry-run mode (log only; do not save changes)",
                Checked = true
            };
            var chkIncludeVariables = new SimpleCheckBox
            {
                Text = "Include variables",
                Checked = true
            };

            // Hidden until a parse or validation failure makes it visible and fills in the
            // message.
            var ctlError = new InfoBox(InfoBoxType.Error) { Visible = false };

            var btnSave = new PostBackButtonLink(
                "Import",
                () =>
                {
                    byte[] infraJson;
                    using (var sr = new StringReader(txtInfrastructure.Text))
                    using (var jsonReader = new Newtonsoft.Json.JsonTextReader(sr))
                    {
                        AllInfrastructureJsonModel infra;
                        // Both malformed JSON from Deserialize and rule failures from
                        // ValidateForImport end up in the same catch.
                        try
                        {
                            var serializer = new Newtonsoft.Json.JsonSerializer();
                            infra = serializer.Deserialize<AllInfrastructureJsonModel>(jsonReader);
                            infra.ValidateForImport();
                        }
                        catch (Exception ex)
                        {
                            ctlError.Visible = true;
                            ctlError.Controls.Add(new LiteralHtml("Validation failed: " + ex.Message, true));
                            // Returning here means no execution is created, and the page renders
                            // again showing the error box.
                            return;
                        }

                        // The execution receives the model's own serialized output, not the raw
                        // editor text.
                        using (var outStream = new MemoryStream())
                        {
                            // leaveOpen is true so outStream still exists for ToArray after the
                            // writer is disposed and flushed.
                            using (var writer = new StreamWriter(outStream, PrivobexLib.UTF8Encoding, 16, true))
                                infra.Write(writer, false);
                            infraJson = outStream.ToArray();
                        }
                    }

                    var execution = new ImportInfrastructureExecution
                    {
                        InfrastructureJson = infraJson,
                        IncludeVariables = chkIncludeVariables.Checked,
                        Mirror = chkMirror.Checked,
                        DryRun = chkDryRun.Checked
                    };
                    // The execution record must exist before the dispatcher is started below; its
                    // id is also needed for the progress page URL.
                    var executionId = DB.Executions_CreateManualExecution("Import Infrastructure", Persistence.SerializeToPersistedObjectXml(execution)).Value;
                    ServiceUtil.RunExecuter("Execution Dispatcher");
                    this.CloseModalWindow(Privobex.BuildMaster.Web.WebApplication.Pages.Executions.ExecutionInProgressPage.BuildUrl(executionId));
                }
            );

            this.MainContent.Add(
                ctlError,
                new SlimFormField("Options:",
                    new Div(chkDryRun),
                    new Div(chkMirror),
                    new Div(chkIncludeVariables)
                ),
                txtInfrastructure,
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
