/*
 * Lets a user load new contents for a configuration file from one of three sources and choose
 * which instances receive them. The sources are a browser upload, a file read from a server
 * through its agent, or a file fetched from a source control provider. The first request reads the
 * file and its instances, shows only the input group named by the "source" query value, and fills
 * the server, provider and instance lists. On postback the two validators require some input and
 * at least one ticked instance. The create handler then reads the bytes from whichever group is
 * visible, writes them to a temp file and redirects to EditConfigurationFile.aspx with that file's
 * name and the serialized instance names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Data;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Proxies;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Agents;

using static Privobex.BuildMaster.Data.Domains;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    [Tag("configuration-files")]
    public class LoadConfigurationFileVersion : HereticalConfigFilePopUpPageBase
    {
        /// <summary>
        /// Row from ConfigurationFiles_Extended for the current ConfigurationFileId, reloaded by
        /// the Load handler on every request.
        /// </summary>
        protected DataRow configFileRow;
        private string deployableName;
        protected InfoBox ctlLoadError;
        protected FormFieldGroup ctlUploadFileGroup;
        protected FileUpload ctlUploadFile;
        protected FormFieldGroup ctlFromServerGroup;
        protected DropDownList ddlServer;
        protected FileBrowserTextBox ctlServerPath;
        protected FormFieldGroup ctlFromScm;
        protected DropDownList ddlSourceControlProviders;
        protected ScmBrowserTextBox ctlScmPath;
        protected FormFieldGroup ctlInstancesGroup;
        /// <summary>
        /// One item per instance of the file; each item's value is the instance name, and that is
        /// what btnCreate_Click forwards.
        /// </summary>
        protected CheckBoxList chklInstances;
        protected StyledCustomValidator vcstHasSelection_chklInstances;
        protected StyledCustomValidator vcstHasFile;
        protected Button btnCreate;

        /// <summary>
        /// Reads the "sourceControlProviderId" query value through Util.Int.ParseN as a nullable
        /// int.
        /// </summary>
        private int? SourceControlProviderId 
        {
            get
            {
                return Util.Int.ParseN(Request.QueryString["sourceControlProviderId"]);
            }
        }

        public LoadConfigurationFileVersion()
        {
            // The Load handler is hooked in the constructor so it runs on every request, postbacks
            // included.
            this.Load += new EventHandler(LoadConfigurationFileVersion_Load);
        }

        private void LoadConfigurationFileVersion_Load(object sender, EventArgs e)
        {
            var ds = StoredProcs
                .ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, YNIndicator.No)
                .ExecuteDataSet("ConfigurationFiles_Extended", "ConfigurationFileInstances_Extended");
            // Rows[0] is read without a check, so a ConfigurationFileId with no matching row
            // throws here.
            this.configFileRow = ds.Tables["ConfigurationFiles_Extended"].Rows[0];
            this.deployableName = (string)configFileRow["Deployable_Name"];
            // Everything below runs only on the first request; view state carries the list items
            // and the group visibility into postbacks, and btnCreate_Click relies on that
            // visibility to pick its source.
            if (!this.IsPostBack)
            {
                var source = Request.QueryString["source"];
                if (!string.IsNullOrEmpty(source))
                {
                    // At most one input group is made visible; an absent or unrecognized "source"
                    // value leaves the groups as the markup declares them.
                    switch (source)
                    {
                        case "upload":
                            this.ctlUploadFileGroup.Visible = true;
                            break;
                        case "server":
                            this.ctlFromServerGroup.Visible = true;
                            break;
                        case "scm":
                            this.ctlFromScm.Visible = true;
                            break;
                    }
                }

                foreach (DataRow row in StoredProcs.Environments_GetServers("N").ExecuteDataTable().Rows)
                    this.ddlServer.Items.Add(new ListItem((string)row["Server_Name"], row["Server_Id"].ToString()));
                foreach (Providers provider in DB.Providers_GetProviders(ProviderTypes.SourceControl, null, null))
                    this.ddlSourceControlProviders.Items.Add(new ListItem(provider.Provider_Name, provider.Provider_Id.ToString()));

                foreach (DataRow instanceRow in ds.Tables["ConfigurationFileInstances_Extended"].Rows)
                {
                    // Text and value are both the instance name; the third argument enables the
                    // item only when the user may edit configuration files in that instance's
                    // environment.
                    var item = new ListItem(
                        (string)instanceRow["Instance_Name"],
                        (string)instanceRow["Instance_Name"],
                        WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ConfigurationFile_Edit, (int)instanceRow["Environment_Id"])
                    );
                    this.chklInstances.Items.Add(item);
                }
            }
        }

        protected void ddlServer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the server path browser tied to whichever server is now selected in the list.
            this.ctlServerPath.ServerId = Privobex.BuildMaster.Util.Int.ParseZ(this.ddlServer.SelectedValue);
        }

        protected void ddlSourceControlProviders_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same pairing for the SCM path browser and the selected provider.
            this.ctlScmPath.SourceControlProviderId = Privobex.BuildMaster.Util.Int.ParseZ(this.ddlSourceControlProviders.SelectedValue);
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new SecuredTask[]
                {
                    SecuredTask.ConfigurationFile_Edit
                };
            }
        }

        /// <summary>
        /// Passes when any one source has input: an uploaded file, a selected server plus a path,
        /// or an SCM path; it does not look at which group is visible.
        /// </summary>
        protected void vcstHasFile_ServerValidate(object sender, ServerValidateEventArgs args)
        {
            // Starts invalid so that falling through every check fails validation.
            args.IsValid = false;
            if (this.ctlUploadFile.HasFile)
            {
                args.IsValid = true;
                return;
            }
            if (!string.IsNullOrEmpty(this.ddlServer.SelectedValue) && !string.IsNullOrEmpty(((TextBox)this.ctlServerPath).Text))
            {
                args.IsValid = true;
                return;
            }
            else if (!string.IsNullOrEmpty(((TextBox)this.ctlScmPath).Text))
            {
                args.IsValid = true;
                return;
            }
        }

        /// <summary>
        /// Valid as soon as one ticked item is found; an empty list or one with nothing ticked
        /// fails.
        /// </summary>
        protected void vcstHasSelection_chklInstances_ServerValidate(object sender, ServerValidateEventArgs args)
        {
            foreach (ListItem item in this.chklInstances.Items)
            {
                if (item.Selected)
                {
                    args.IsValid = true;
                    return;
                }
            }
            args.IsValid = false;
        }

        protected void btnCreate_Click(object sender, EventArgs e)
        {
            // IsValid covers both custom validators, so nothing is read unless some input and an
            // instance selection exist.
            if (!this.IsValid)
                return;

            // Starts as an empty array so a branch that only sets an error still leaves fileData
            // non-null.
            byte[] fileData= new byte[]{};
            string error = null;

            //file chosen
            if (this.ctlUploadFileGroup.Visible)
            {
                //no file in upload
                if (!this.ctlUploadFile.HasFile)
                {
                    error = "No file was provided in the upload form.";
                }
                //upload
                else
                {
                    // The buffer is sized from the posted ContentLength and then filled from the
                    // input stream with a single Read call.
                    fileData = new byte[ctlUploadFile.PostedFile.ContentLength];
                    ctlUploadFile.PostedFile.InputStream.Read(fileData,0,fileData.Length);
                }
            }
            //server
            else if (this.ctlFromServerGroup.Visible)
            {
                // The id comes from the list value, which Load filled from Server_Id.
                int serverId = int.Parse(ddlServer.SelectedValue);
                try
                {
                    //open connection
                    using (var agent = Util.Agents.CreateAgentFromId(serverId))
                        fileData = agent.GetService<IFileOperationsExecuter>().ReadFileBytes(((TextBox)this.ctlServerPath).Text);
                }
                catch (Exception ex)
                {
                    // Any failure while connecting or reading becomes a message for the user
                    // instead of failing the page.
                    error = "There was an error reading the file from the remote server. The specific message returned was: " + ex.Message;
                }
            }
            //scm
            else
            {
                // Reached whenever neither the upload group nor the server group is visible.
                try
                {
                    int sourceControlProviderId = int.Parse(this.ddlSourceControlProviders.SelectedValue);
                    using (ProxiedProvider proxy = Util.Proxy.CreateProviderProxy(sourceControlProviderId))
                    {
                        // dynamic defers binding GetFileContents to run time; a missing service or
                        // method throws there, and the catch below reports it.
                        dynamic scm = proxy.TryGetService<SourceControlProviderBase>();
                        fileData = scm.GetFileContents(((TextBox)this.ctlScmPath).Text);
                    }
                }
                catch (Exception ex)
                {
                    error = "There was an error reading the file from source control. The specific message returned was: " + ex.Message;
                }
            }

            // Hidden first so an error from an earlier postback does not stay on screen after a
            // successful load.
            this.ctlLoadError.Visible = false;

            if (!string.IsNullOrEmpty( error ) ){ // we have an error for the user
                // Cleared before adding so only the current message shows.
                this.ctlLoadError.Controls.Clear();
                this.ctlLoadError.Visible = true;
                CUtil.Add(this.ctlLoadError, error);
            }
            else
            {
                //build instance list
                var instanceNames = new List<string>();
                // Collects the values, that is the instance names, of the ticked items.
                foreach (ListItem item in this.chklInstances.Items)
                {
                    if (item.Selected)
                        instanceNames.Add(item.Value);
                }
                //write file locally
                var tempFileName = Path.GetTempFileName();
                // Writes the bytes to a new temp file; only its file name, not the full path, goes
                // into the redirect.
                File.WriteAllBytes(tempFileName, fileData);

                // The instance list travels as one string from Persistence.SerializeStringArray,
                // URL-encoded like the file name.
                Response.Redirect(string.Format(
                    "EditConfigurationFile.aspx?configurationFileId={0}&load={1}&instances={2}",
                    this.ConfigurationFileId,
                    WUtil.UrlEncode(Path.GetFileName(tempFileName)),
                    WUtil.UrlEncode(Privobex.BuildMaster.Util.Persistence.SerializeStringArray(instanceNames.ToArray()))
                ));
            }
        }
    }
}
