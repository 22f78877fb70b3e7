/*
 * Builds a two-step modal that imports a script of a given type from an uploaded file, a source
 * control provider or a server; which source is used depends on which query-string id is present.
 * In the first step the user picks a file and an optional encoding. The load click then reads the
 * file into memory, asks the script type's component for metadata, and fills in the name,
 * description and parameter table. The metadata, and the file text re-encoded as UTF-8 bytes, are
 * kept in view state so that the later Save postback can create the script record, its parameters
 * and its first version. Save depends on a prior load, because it reads those view state entries.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Extensibility.Scripting;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.IO;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using InfoBox = Privobex.Web.Controls.InfoBox;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Scripts
{
    [ModalPage]
    [PageTitle("Import Script")]
    [CanonicalUrl("/administration/scripts/import")]
    [SecuredTaskRequired(SecuredTask.ScriptRepositoryManage)]
    [Tag("script-repository")]
    internal sealed class ImportScriptPage : BuildMasterPage
    {
        /// <summary>
        /// Required, and matched case-insensitively against the registered script type codes when
        /// the page builds its controls.
        /// </summary>
        [QueryStringArgument]
        public string ScriptTypeCode { get; set; }
        /// <summary>
        /// When set, the file is picked from this server's file system instead of being uploaded.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }
        /// <summary>
        /// When set, the file is picked from this source control provider. It takes precedence over
        /// ServerId both for the picker type and for loading.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ProviderId { get; set; }

        /// <summary>
        /// Optional ids left null are passed to Arg as null; the provider and server pick-list
        /// pages each fill in only one of them.
        /// </summary>
        public static string BuildUrl(string scriptTypeCode, int? serverId = null, int? providerId = null)
        {
            return BuildBaseUrl<ImportScriptPage>(
                Arg("ScriptTypeCode", scriptTypeCode),
                Arg("ServerId", serverId),
                Arg("ProviderId", providerId)
            );
        }

        protected override void CreateChildControls()
        {
            // First throws InvalidOperationException when no registered script type matches the
            // code, so an unknown code fails the page instead of showing an empty form.
            var scriptType = ExtensionsManager.GetComponentsByProperties<ScriptTypePropertiesAttribute>()
                .First(s => string.Equals(s.Properties.ScriptTypeCode, this.ScriptTypeCode, StringComparison.OrdinalIgnoreCase));

            // The picker follows the source: a source control browser when a provider id is given,
            // otherwise a server file browser. It starts hidden and is shown below only when an id
            // is present; plain uploads keep the FileUpload visible instead.
            ValidatingTextBox txtFileBrowser = this.ProviderId != null
                ? new ScmBrowserTextBox { SourceControlProviderId = this.ProviderId, Required = true, Visible = false }
                : new FileBrowserTextBox { ServerId = this.ServerId, IncludeFiles = true, BindToControlId = null, Required = true, Visible = false };

            var ctlUploader = new FileUpload();
            var ddlEncoding = new EncodingPicker();

            // This is the default wording for uploads. The blocks below overwrite it, and if both
            // ids are given, the server wording is the one that remains.
            var text = string.Format("Select the {0} script to upload.", scriptType.Name);

            if (this.ProviderId != null)
            {
                var provider = DB.Providers_GetProvider(this.ProviderId);
                text = string.Format("Select the {0} script in {1} to import.", scriptType.Name, provider.Provider_Name);

                ctlUploader.Visible = false;
                txtFileBrowser.Visible = true;
            }

            if (this.ServerId != null)
            {
                // First throws if the stored procedure returns no server for the id.
                var server = StoredProcs.Environments_GetServer(this.ServerId).Execute().Servers.First();
                text = string.Format("Select the {0} script on {1} to import.", scriptType.Name, server.Server_Name);

                ctlUploader.Visible = false;
                txtFileBrowser.Visible = true;
            }
            
            // The 50-character cap also applies to names taken from script metadata.
            var txtScriptName = new ValidatingTextBox
            {
                MaxLength = 50,
                Required = true
            };

            var txtScriptDescription = new ValidatingTextBox
            {
                TextMode = TextBoxMode.MultiLine,
                Rows = 5
            };

            var ctlErrorText = new P();
            var ctlErrorBox = new InfoBox
            {
                BoxType = InfoBoxType.Error,
                Visible = false,
                Controls = { ctlErrorText }
            };

            var ctlStep1Container = new PlaceHolder
            {
                Controls =
                {
                    new P(text),
                    txtFileBrowser,
                    ctlUploader,
                    new P("Select the encoding for the script file."),
                    ddlEncoding
                }
            };

            // Only the header is built here; the load click adds rows once metadata has been read.
            var tblParamters = new StyledTable(
                new StyledTableHeaderRow("Name", "Description")
            );

            var ctlStep2Container = new PlaceHolder
            {
                Visible = false,
                Controls =
                {
                    new SlimFormField("Details:", 
                        new Div("Name:", txtScriptName),
                        new Div("Description (optional):", txtScriptDescription)
                    ),
                    new SlimFormField("Parameter metadata:", tblParamters)
                }
            };

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save",
                Visible = false
            };

            var btnLoadScript = new PostBackButtonLink
            {
                InnerText = "Import Script"
            };

            // Reads the chosen file into a memory stream, derives a default name, extracts
            // metadata, stores the data in view state and switches the page to step two.
            btnLoadScript.Click += (s, e) =>
            {
                string scriptName;
                SlimMemoryStream scriptStream;

                // The uploader's visibility identifies the upload source, because it is hidden
                // whenever a provider or server id is present.
                if (ctlUploader.Visible)
                {
                    // When no file was uploaded, the error box is shown and the page stays on step
                    // one.
                    if (!ctlUploader.HasFile)
                    {
                        ctlErrorBox.Visible = true;
                        ctlErrorText.InnerText = "You must select a file to upload.";
                        return;
                    }

                    // For an upload named "deploy.ps1" the fallback name is "deploy".
                    scriptName = Path.GetFileNameWithoutExtension(ctlUploader.FileName);
                    scriptStream = new SlimMemoryStream();
                    ctlUploader.FileContent.CopyTo(scriptStream);
                    // Rewind so that the metadata reader and the UTF-8 conversion both start at
                    // the first byte.
                    scriptStream.Position = 0;
                }
                else if (this.ProviderId != null)
                {
                    // PathEx.GetFileName takes the last segment of the picker path and the
                    // extension is then dropped, so "scripts/build.ps1" gives "build".
                    scriptName = Path.GetFileNameWithoutExtension(PathEx.GetFileName(txtFileBrowser.Text));

                    using (var provider = Util.Proxy.CreateProviderProxy(this.ProviderId.Value))
                    {
                        // The service is held as dynamic, so GetFileContents is bound at run time
                        // and its result is cast to a byte array.
                        dynamic sourceControl = provider.TryGetService<SourceControlProviderBase>();
                        scriptStream = new SlimMemoryStream((byte[])sourceControl.GetFileContents(txtFileBrowser.Text), false);
                    }
                }
                else if (this.ServerId != null)
                {
                    scriptName = Path.GetFileNameWithoutExtension(PathEx.GetFileName(txtFileBrowser.Text));

                    // The agent and the remote file stream are both disposed once the content has
                    // been copied into memory.
                    using (var agent = Util.Agents.CreateAgentFromId(this.ServerId.Value))
                    using (var stream = agent.GetService<IFileOperationsExecuter>().OpenFile(txtFileBrowser.Text, FileMode.Open, FileAccess.Read))
                    {
                        scriptStream = new SlimMemoryStream();
                        stream.CopyTo(scriptStream);
                        scriptStream.Position = 0;
                    }
                }
                else
                {
                    // Reached only when the uploader is hidden and neither id is set.
                    throw new ArgumentException();
                }

                // Not every script type component reads metadata. When the cast yields null, the
                // name and description stay empty and no parameter rows are added.
                var reader = Activator.CreateInstance(scriptType.ComponentType) as IScriptMetadataReader;
                if (reader != null)
                {
                    // When no encoding is chosen, the reader detects one from a byte order mark.
                    var scriptMetadata = reader.GetScriptMetadata(
                        ddlEncoding.SelectedEncoding == null ? new StreamReader(scriptStream, true) : new StreamReader(scriptStream, ddlEncoding.SelectedEncoding)
                    ); 

                    if (scriptMetadata != null)
                    {
                        // A name found in the script wins; the file name is used only when the
                        // metadata has none.
                        txtScriptName.Text = scriptMetadata.Name ?? scriptName;
                        txtScriptDescription.Text = scriptMetadata.Description;

                        // Kept for the Save postback, which creates parameter records from it.
                        this.ViewState["ScriptMetadata"] = scriptMetadata;

                        // Null means the parameters are unknown and zero means there are none;
                        // each case shows a single row spanning both columns.
                        if (scriptMetadata.Parameters == null)
                        {
                            tblParamters.Rows.Add(new StyledTableRow(new StyledTableCell("Parameters could not be determined from this script.") { ColumnSpan = 2 }));
                        }
                        else if (scriptMetadata.Parameters.Count == 0)
                        {
                            tblParamters.Rows.Add(new StyledTableRow(new StyledTableCell("None") { ColumnSpan = 2 }));
                        }
                        else
                        {
                            foreach (var parameter in scriptMetadata.Parameters)
                            {
                                // An empty description shows an italic "none" instead of a blank
                                // cell.
                                tblParamters.Rows.Add(new StyledTableRow(parameter.Name, !string.IsNullOrEmpty(parameter.Description) ? parameter.Description : (object)new I("none")));
                            }
                        }
                    }
                }

                // The metadata reader has moved the stream position, so a rewind is needed before
                // the whole file is converted.
                scriptStream.Position = 0;
                // Stored as UTF-8 bytes whatever the source encoding, using the same encoding
                // choice as the metadata read.
                this.ViewState["ScriptData"] = ReadAsUTF8(scriptStream, ddlEncoding.SelectedEncoding);

                // Swaps step one for step two and replaces the load button with Save.
                ctlStep1Container.Visible = false;
                ctlStep2Container.Visible = true;
                btnLoadScript.Visible = false;
                btnSave.Visible = true;
            };

            // Runs on a later postback, so apart from the text boxes everything it needs comes
            // from view state.
            btnSave.Click += (s, e) =>
            {
                var scriptId = DB.Scripts_CreateOrUpdateScript(null, txtScriptName.Text, txtScriptDescription.Text, this.ScriptTypeCode, true, true).Value;

                // This entry is absent when the type had no metadata reader or the reader returned
                // null; in that case no parameters are saved.
                var metadata = this.ViewState["ScriptMetadata"] as ScriptMetadata;
                if (metadata != null && metadata.Parameters != null)
                {
                    foreach (var parameter in metadata.Parameters)
                    {
                        // Parameters without an input type are saved as standard parameters.
                        DB.Scripts_CreateOrUpdateParameter(
                            scriptId,
                            parameter.Name,
                            parameter.InputTypeCode ?? Privobex.BuildMaster.Data.Domains.ScriptParameterTypes.Standard,
                            parameter.DefaultValue,
                            parameter.Description
                        );
                    }
                }

                // The stored UTF-8 content becomes a version of the newly created script id.
                DB.Scripts_CreateVersion(null, scriptId, (byte[])this.ViewState["ScriptData"]);

                CloseModalWindow(ScriptDetailsPage.BuildUrl(scriptId));
            };

            this.MainContent.Add(
                ctlStep1Container,
                ctlStep2Container,
                new ActionButtonContainer(
                    btnLoadScript,
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Decodes the stream with the given encoding, or with one detected from a byte order mark
        /// when null, then re-encodes the text through a StreamWriter, which by default writes
        /// UTF-8 without a byte order mark.
        /// </summary>
        private static byte[] ReadAsUTF8(Stream stream, Encoding encoding)
        {
            using (var memoryStream = new SlimMemoryStream())
            {
                var reader = encoding == null ? new StreamReader(stream, true) : new StreamReader(stream, encoding);
                var writer = new StreamWriter(memoryStream);
                // Copies 4096 characters at a time until Read returns zero at the end of the
                // stream.
                var buffer = new char[4096];
                var read = reader.Read(buffer, 0, buffer.Length);
                while (read > 0)
                {
                    writer.Write(buffer, 0, read);
                    read = reader.Read(buffer, 0, buffer.Length);
                }
                // Flush pushes buffered characters into the memory stream before ToArray; without
                // it, the tail of the text would be missing.
                writer.Flush();

                return memoryStream.ToArray();
            }
        }
    }
}
