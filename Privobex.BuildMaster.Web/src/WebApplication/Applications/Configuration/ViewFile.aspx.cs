/*
 * A pop-up that shows one stored version of a configuration file instance. PreInit loads the
 * version row using the file id, the instance name and an optional version number from the query
 * string. Load then uses that row to build the title, the decoded file text and a download link.
 * EnvironmentId reads from the same row, so it can only be used after PreInit has run.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Applications.Configuration;
using Privobex.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    [Privobex.BuildMaster.Tag("configuration-files")]
    public class ViewFile : HereticalPopUpPageBase
    {
        /// <summary>
        /// Set in PreInit and read by Load and EnvironmentId. If the stored procedure returns no
        /// row, it stays null and those readers throw.
        /// </summary>
        private DataRow configurationFileVersion;
        protected HyperLink lnkDownload;
        protected HtmlGenericControl divBodyHeading;
        protected HtmlGenericControl ctlFileContents;

        private int ConfigurationFileId
        {
            get { return this.parseQueryStringId("configurationFileId"); }
        }
        private string InstanceName
        {
            get 
            {
                // A missing or empty instanceName throws ArgumentException instead of querying
                // with no instance.
                if (string.IsNullOrEmpty(this.Request.QueryString["instanceName"]))
                    throw new ArgumentException("Invalid instance", "instanceName");
                return this.Request.QueryString["instanceName"];
            }
        }
        private int VersionNumber
        {
            get
            {
                return parseQueryStringId("versionNumber", false);
            }
        }
        /// <summary>
        /// The environment comes from the loaded file version, not from the query string.
        /// </summary>
        protected override int EnvironmentId
        {
            get { return (int)this.configurationFileVersion["Environment_Id"]; }
        }

        public ViewFile()
        {
            this.PreInit += this.ViewFile_PreInit;
            this.Load += this.ViewFile_Load;
        }

        void ViewFile_PreInit(object sender, EventArgs e)
        {
            // A version number of 0 is passed to the stored procedure as null through NullIf(0).
            this.configurationFileVersion = StoredProcs.ConfigurationFiles_GetConfigurationFileVersion(
                this.ConfigurationFileId,
                this.InstanceName,
                this.VersionNumber.NullIf(0)
            ).ExecuteDataRow();

        }
        void ViewFile_Load(object sender, EventArgs e)
        {
            this.Title = string.Format("{0} - {1} (v{2}, rel. {3})", this.configurationFileVersion["FilePath_Text"], this.configurationFileVersion["Instance_Name"], this.configurationFileVersion["Version_Number"], this.configurationFileVersion["Release_Number"]);
            this.divBodyHeading.InnerText = this.Title;
            // The stored bytes are decoded with the response's own content encoding. InnerText
            // encodes markup characters, so the file contents display literally instead of being
            // parsed as HTML.
            this.ctlFileContents.InnerText = this.Response.ContentEncoding.GetString((byte[])this.configurationFileVersion["File_Bytes"]);
            // The link takes instance, version and release from the loaded row rather than the
            // query string, so a request made with version 0 still links to the concrete version
            // that was shown.
            this.lnkDownload.NavigateUrl = string.Format("DownloadInstance.ashx?configurationFileId={0}&instanceName={1}&version={2}&release={3}", this.ConfigurationFileId, this.configurationFileVersion["Instance_Name"], this.configurationFileVersion["Version_Number"], this.configurationFileVersion["Release_Number"]);
        }

        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ConfigurationFiles_View }; }
        }
    }
}
