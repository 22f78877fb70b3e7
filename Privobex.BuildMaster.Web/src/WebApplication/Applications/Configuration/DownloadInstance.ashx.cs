/*
 * Streams one stored configuration file version back as a download. It reads the file id, instance
 * name and version from the query string and loads the matching row. It then checks that the
 * current user may manage configuration files for that row's application and environment, and
 * writes the stored bytes as an attachment. The attachment's file name is taken from the stored
 * path.
 */
using System;
using System.Linq;
using System.Security;
using System.Web;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    public class DownloadInstance : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            // int.Parse throws if configurationFileId or version is missing or not a number, so
            // such a request ends here.
            int configurationFileId = int.Parse(context.Request.QueryString["configurationFileId"]);
            string instanceName = context.Request.QueryString["instanceName"];
            int version = int.Parse(context.Request.QueryString["version"]);
            string release = context.Request.QueryString["release"];

            var inst = Privobex.BuildMaster.Data.StoredProcs.ConfigurationFiles_GetConfigurationFileVersion(configurationFileId, instanceName, version).ExecuteDataRow();
            if (inst == null)
                throw new InvalidOperationException("Configuration file was not found.");
            // The permission check needs the row's own application and environment ids, so it can
            // only run after the lookup.
            if (!Web.Security.WebUserContext.CanPerformTask(Web.Security.SecuredTask.ManageConfigurationFiles, applicationId: (int)inst["Application_Id"], environmentId: (int)inst["Environment_Id"]))
                throw new SecurityException();

            var invalids = System.IO.Path.GetInvalidFileNameChars();
            var path = (string)inst["FilePath_Text"];
            // Removes every character that GetInvalidFileNameChars reports before the path is used
            // in the header.
            path = new string(path.Where(c => !invalids.Contains(c)).ToArray());

            var filename = System.IO.Path.GetFileName(path);
            context.Response.Clear();
            // The attachment disposition makes browsers offer a download named after the stored
            // file.
            context.Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}\"", filename));
            context.Response.ContentType = "text/xml";
            context.Response.BinaryWrite((byte[])inst["File_Bytes"]);
        }

        public bool IsReusable
        {
            get
            {
                // A new handler instance is used for each request.
                return false;
            }
        }
    }
}
