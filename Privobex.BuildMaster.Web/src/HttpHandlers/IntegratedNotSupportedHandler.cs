/*
 * Answers every request with a 500 status and an HTML page telling an administrator how to switch
 * the IIS application pool from Integrated to Classic pipeline mode, then ends the response.
 */
namespace Privobex.BuildMaster.Web.HttpHandlers
{
    internal class IntegratedNotSupportedHandler : System.Web.IHttpHandler
    {
        /// <summary>
        /// Returning true lets ASP.NET reuse one instance across requests, which holds because the
        /// handler keeps no fields or per-request state.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(System.Web.HttpContext context)
        {
            context.Response.StatusCode = 500;
            context.Response.ContentType = "text/html";
            // Each step is separated by a <br /> for the browser and a CRLF for readable page
            // source, and step 1 names the current server through Environment.MachineName.
            context.Response.Write(
                "<br />BuildMaster does not support IntegratedPipeline mode. Please change the application pool to Classic mode:" +
                "\r\n<br />" +
                "\r\n<br />1. Log on to this server (" + System.Environment.MachineName + ") as a member of the local Administrators group." +
                "\r\n<br />2. Click Start, point to Administrative Tools, and then click Internet Information Services (IIS) Manager." +
                "\r\n<br />3. In the IIS Manager, expand the name of your IIS server, and then click Application Pools." +
                "\r\n<br />4. Under Application Pools, locate the name of one of the applications created for you when you BuildMaster was installed (default: BuildMasterAppPool), right-click the application, and then click Advanced Settings." +
                "\r\n<br />5. In the Advanced Settings dialog box, click the Managed Pipeline Mode dropdown list, select Classic, and then click OK." +
                "\r\n<br />6. Click Start and then click Run." + 
                "\r\n<br />7. In the Run dialog box, type cmd and then click OK." +
                "\r\n<br />8. In the command window, type iisreset to stop and then restart IIS." +
                "\r\n<br />9. Close the command window."
            );
            // Ends the response so no later pipeline output is appended after the instructions.
            context.Response.End();
        }
    }
}
