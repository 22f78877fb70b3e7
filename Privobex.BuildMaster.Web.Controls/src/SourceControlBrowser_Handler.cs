/*
 * Handles a browser request for one branch of a source-control directory tree and returns that
 * branch as an HTML fragment sent as text/plain. ProcessRequest copies the query-string values
 * into fields, picks or builds a source-control provider, and fetches the entry for the clicked
 * path. GetFolderBrowserHtml then writes that entry as nested divs, calling itself for each
 * subdirectory and reading the same fields at every level. Each folder and file element calls
 * client-side toggle, select and optional double-click functions with the element id and the item
 * path.
 */
using System;
using System.IO;
using System.Text;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Web;
using System.Web;
using System.Web.SessionState;

namespace Privobex.BuildMaster.Web.Controls
{
    public class SourceControlBrowser_Handler : IHttpHandler
    {

        /// <summary>
        /// Per-request values set by ProcessRequest and read by GetFolderBrowserHtml at every level
        /// of recursion.
        /// </summary>
        private int serverId;
        private string elementId;
        private string selectedPath;
        private string clickedPath;
        private bool hasDoubleClickCommand;
        private SourceControlProviderBase scProvider;
        private SourceControlBrowser.DisplayModes displayMode;

        public void ProcessRequest(HttpContext context)
        {
            this.elementId = context.Request.QueryString["elementId"];

            this.selectedPath = context.Request.QueryString["value"] ?? "";
            this.clickedPath = context.Request.QueryString["clickedPath"] ?? "";

            int providerId;
            // A missing or non-numeric id becomes 0, which the check below treats as unset.
            providerId = int.TryParse(context.Request.QueryString["providerId"], out providerId) ? providerId : 0;
            serverId = int.TryParse(context.Request.QueryString["serverId"], out serverId) ? serverId : 0;

            if (providerId <= 0 && serverId <= 0)
                throw new ArgumentException("Either providerId or serverId must be set");

            // The name must match a DisplayModes member exactly, because this overload of
            // Enum.Parse is case-sensitive.
            this.displayMode = (SourceControlBrowser.DisplayModes)System.Enum.Parse(typeof(SourceControlBrowser.DisplayModes), context.Request.QueryString["displayMode"]);

            this.hasDoubleClickCommand = bool.TryParse(context.Request.QueryString["hasDoubleClickCommand"], out this.hasDoubleClickCommand) ? this.hasDoubleClickCommand : false;

            if (providerId > 0)
            {
                // With no server the provider is created locally; otherwise it is created with the
                // false flag and wrapped in a remote proxy for that server. The "as" cast gives
                // null for any provider that is not a source-control provider, which the next
                // check rejects.
                this.scProvider = serverId == 0 ? Util.Providers.CreateProviderFromId(providerId) as SourceControlProviderBase : Util.Providers.CreateProviderFromId(providerId, false).CreateRemoteProxy(serverId) as SourceControlProviderBase;
                if (this.scProvider == null)
                    throw new ArgumentException("Could not load provider ID " + providerId.ToString() + " is not a valid source control provider.");
            }
            else
            {
                // Only serverId is set here, so it is positive: the file-system provider is loaded
                // by type name from the BuildMasterExtensions assembly and then always proxied to
                // that server.
                scProvider = (SourceControlProviderBase)Activator.CreateInstance("BuildMasterExtensions", "Privobex.BuildMaster.Extensibility.Providers.SourceControl.FileSystem.FileSystemProvider").Unwrap();
                scProvider = (SourceControlProviderBase)scProvider.CreateRemoteProxy(serverId);
            }

            // The tree starts at clickedPath, which is an empty string when the request does not
            // supply one.
            var dir = this.GetDirectoryEntryInfo(this.clickedPath);

            context.Response.ContentType = "text/plain";
            context.Response.Write(this.GetFolderBrowserHtml(dir));
            context.Response.End();
        }

        private DirectoryEntryInfo GetDirectoryEntryInfo(string path)
        {
            // The second argument asks for a recursive listing whenever the provider reports that
            // it always recurses this path.
            return this.scProvider.GetDirectoryEntryInfo(path, scProvider.AlwaysRecursesPath(path));
        }
        private string GetFolderBrowserHtml(DirectoryEntryInfo rootDirectory)
        {
            var sb = new StringBuilder();

            // The container is shown if the selected path equals this root, starts with it once
            // separators are trimmed from both ends, or if this root was clicked. For example,
            // selected "/src/lib/" and root "/src" trim to "src/lib" and "src", so the div is
            // shown.
            sb.AppendFormat("<div id=\"{0}_contents\" style=\"margin-left: 10px; display: {1};\">", HttpUtility.HtmlAttributeEncode(rootDirectory.Path), (this.selectedPath.Equals(rootDirectory.Path, StringComparison.InvariantCultureIgnoreCase) || (selectedPath.Trim(scProvider.DirectorySeparator).StartsWith(rootDirectory.Path.Trim(scProvider.DirectorySeparator), StringComparison.InvariantCultureIgnoreCase) ||
                clickedPath.Equals(rootDirectory.Path, StringComparison.InvariantCultureIgnoreCase))) ? "block" : "none");

            // The element id goes into a JavaScript string inside an HTML attribute, so it is
            // JavaScript-escaped first and attribute-encoded second.
            string elementIdAttr = HttpUtility.HtmlAttributeEncode(CUtil.JavaScript.Escape(this.elementId ?? string.Empty));

            string dblClickString = string.Empty;
            if (this.hasDoubleClickCommand)
                dblClickString = " ondblclick=\"PrivobexBuildMasterWebControlsSourceControlBrowser_doubleClick('" + elementIdAttr + "');\"";

            //render subdirectories
            if (rootDirectory.SubDirectories != null)
            {
                for (int i = 0; i < rootDirectory.SubDirectories.Length; i++)
                {
                    var curDir = rootDirectory.SubDirectories[i];

                    //This is ugly, however, it may be improved by building server-side "paging" into the provider interface
                    //  it would allow providers to request only X number of directories at a time, regardless if the provider
                    //  can drill down so few levels at a time
                    bool isSelected = false;
                    // A subdirectory on the selected path gets the open-folder icon. If the
                    // provider did not recurse for the parent, its children are fetched now so the
                    // recursive call below can go down to the selection. For example, selected
                    // "/src/lib/x" opens both "/src" and "/src/lib".
                    if (this.selectedPath.ToLower().StartsWith(curDir.Path.ToLower()))
                    {
                        isSelected = true;
                        if (!scProvider.AlwaysRecursesPath(rootDirectory.Path))
                            curDir = this.GetDirectoryEntryInfo(curDir.Path);
                    }

                    // {0} is the encoded path used as the element id, {1} the escaped path passed
                    // to the click handlers, {2} the display name, {3} the icon file, {4} the
                    // optional double-click attribute and {5} the escaped element id.
                    sb.AppendFormat("<div id=\"{0}\" class=\"folder\"><img id=\"{0}_icon\" src=\"/Resources/Images/FileTree/{3}.png\" onclick=\"PrivobexBuildMasterWebControlsSourceControlBrowser_toggleFolder('{5}', '{1}');\" style=\"cursor: pointer; float: left;\" /><span onclick=\"PrivobexBuildMasterWebControlsSourceControlBrowser_selectItem('{5}', '{1}');\"{4}>{2}</span></div>", HttpUtility.HtmlAttributeEncode(curDir.Path), HttpUtility.HtmlAttributeEncode(CUtil.JavaScript.Escape(curDir.Path)), HttpUtility.HtmlEncode(curDir.Name), isSelected ? "folder_open" : "directory", dblClickString, elementIdAttr);

                    // The child's contents div follows its folder div at once and stays hidden
                    // unless the selected or clicked path reaches it.
                    sb.Append(this.GetFolderBrowserHtml(curDir));
                }
            }

            // Files are listed only in FoldersAndFiles mode, and after every subdirectory.
            if (this.displayMode == SourceControlBrowser.DisplayModes.FoldersAndFiles && rootDirectory.Files != null)
            {
                foreach (FileEntryInfo file in rootDirectory.Files)
                {
                    sb.AppendFormat("<div id=\"{0}\" class=\"file\" onclick=\"PrivobexBuildMasterWebControlsSourceControlBrowser_selectItem('{4}', '{1}');\"{3}><img src=\"/Resources/Images/FileTree/file.png\">{2}</div>", HttpUtility.HtmlAttributeEncode(file.Path), HttpUtility.HtmlAttributeEncode(CUtil.JavaScript.Escape(file.Path)), HttpUtility.HtmlEncode(file.Name), dblClickString, elementIdAttr);
                }
            }

            sb.Append("</div>");
            return sb.ToString();
        }
        public bool IsReusable
        {
            get { return false; }
        }
    }
}
