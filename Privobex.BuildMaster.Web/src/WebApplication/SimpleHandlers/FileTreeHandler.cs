/*
 * Serves file-tree requests. ProcessRequest reads the posted path, display mode, provider id and
 * server id, swaps the server id for the first server in its group when there is one, and loads
 * that server. It then sets an X-BM-FileTree-Title header naming the server, and also the provider
 * when providerId is positive, and throws NotSupportedException on both branches. The private
 * helpers emit jQuery FileTree markup: WriteDirectoryEntry writes a hidden ul of directory and
 * optional file items, recursing into some subdirectories, and WriteDirectoryEntryLink writes each
 * anchor with its path in rel.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    /// <summary>
    /// AJAX handler for jQuery FileTree.
    /// </summary>
    [CanonicalUrl("/_h/file-tree")]
    internal sealed class FileTreeHandler : SimpleHandler
    {
        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="context">Context.</param>
        protected override void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/html";

            string selectPath = context.Request.Form["selectPath"];
            var path = context.Request.Form["path"];
            var foldersOnly = context.Request.Form["displayMode"] == "FoldersAndFiles";
            // A null parse result becomes 0, so a request without a providerId takes the
            // server-only branch below.
            int providerId = AH.ParseInt(context.Request.Form["providerId"]) ?? 0, serverId = AH.ParseInt(context.Request.Form["serverId"]) ?? 0;

            // When serverId names a group that has members, the first member's id replaces it;
            // otherwise serverId is used unchanged.
            var firstServerInGroup = DB.Servers_GetServersInGroup(serverId, (YNIndicator)"N").FirstOrDefault();
            if (firstServerInGroup != null)
                serverId = firstServerInGroup.Server_Id;

            // First throws if the lookup returns no server row.
            var server = DB.Servers_GetServer(serverId).Servers.First();

            if (providerId > 0)
            {
                var provider = DB.Providers_GetProvider(providerId);
                context.Response.AppendHeader("X-BM-FileTree-Title", string.Format("Browsing Files in {0} ({1})", provider.Provider_Name, server.Server_Name));
                throw new NotSupportedException("File tree is no longer supported.");
            }
            else
            {
                context.Response.AppendHeader("X-BM-FileTree-Title", string.Format("Browsing Files on {0}", server.Server_Name));
                throw new NotSupportedException("File tree is no longer supported.");
            }
        }

        private static void WriteDirectoryEntry(HtmlTextWriter writer, DirectoryEntryInfo dir, string path, SourceControlBrowser.DisplayModes displayMode, Func<string, DirectoryEntryInfo> dirhelper)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "jqueryFileTree");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            writer.Indent++;
            foreach (var subDir in dir.SubDirectories)
            {
                // A subdirectory counts as on the requested path when path begins with its Path;
                // for example, path C:\src\app with subDir C:\src gives true.
                bool isInPath = !string.IsNullOrEmpty(path) && path.StartsWith(subDir.Path);

                // Directories that are on the path or already hold children are expanded now and
                // marked directoryLoaded; the others render collapsed, with no nested list.
                bool treeLoaded = isInPath || (subDir.SubDirectories != null && subDir.SubDirectories.Length > 0);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "directory collapsed" + (treeLoaded ? " directoryLoaded" : ""));
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.Indent++;

                WriteDirectoryEntryLink(writer, subDir, path);

                if (treeLoaded)
                {
                    writer.Indent++;
                    // Directories on the path are fetched again through dirhelper so that their
                    // children are present; the others reuse the subdirectories they already hold.
                    WriteDirectoryEntry(
                        writer,
                        isInPath ? dirhelper(subDir.Path) : subDir,
                        path,
                        displayMode,
                        dirhelper
                    );
                    writer.Indent--;
                }

                writer.RenderEndTag();
                writer.Indent--;
            }

            // Files are listed only in FoldersAndFiles mode, and they come after all the
            // directories.
            if (displayMode == SourceControlBrowser.DisplayModes.FoldersAndFiles)
            {
                foreach (var file in dir.Files)
                {
                    // The class carries the extension without its dot, so build.cs gives ext_cs
                    // and a name with no extension gives ext_.
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "file ext_" + Path.GetExtension(file.Name).TrimStart('.'));
                    writer.RenderBeginTag(HtmlTextWriterTag.Li);
                    writer.Indent++;
                    WriteDirectoryEntryLink(writer, file, path);
                    writer.RenderEndTag();
                    writer.Indent--;
                }
            }

            writer.RenderEndTag();
            writer.Indent--;
        }
        private static void WriteDirectoryEntryLink(HtmlTextWriter writer, SystemEntryInfo entry, string path)
        {
            // Only the entry whose path exactly equals the requested path gets the selected class.
            if (!string.IsNullOrEmpty(path) && path.Equals(entry.Path))
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "selected");

            // rel carries the full path, and href is # so the anchor holds the path without
            // linking to a page.
            writer.AddAttribute(HtmlTextWriterAttribute.Rel, entry.Path);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.WriteEncodedText(entry.Name);
            writer.RenderEndTag();
        }
    }
}
