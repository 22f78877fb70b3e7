/*
 * Renders a build-scoped gadget listing a build's artifacts grouped by deployable, each with links
 * to its details page and, when the file is on disk, a download link. The artifact base path is
 * read from configuration when the gadget is constructed and combined with each artifact row to
 * locate its file. CreateFullSizeGadgetControl fetches the rows, checks the user's permission,
 * then groups and sorts them and hands each row to BuildArtifactControl, while
 * BuildDeployableTitleControl supplies each group's heading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Build
{
    [GadgetProperties("Build Artifacts", "Displays the artifacts associated with a build.", GadgetScope.Build)]
    public sealed class BuildArtifactsGadget : GadgetBase
    {
        /// <summary>
        /// Root directory passed to Util.Artifacts.GetFullArtifactPath when checking whether each
        /// artifact file exists on disk.
        /// </summary>
        private string artifactsBasePath;

        public BuildArtifactsGadget()
        {
            this.artifactsBasePath = CoreExConfig.ArtifactsBasePath;
        }

        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var artifacts = Privobex.BuildMaster.Data.StoredProcs.Artifacts_GetArtifacts(context.ApplicationId, context.ReleaseNumber, context.BuildNumber, null, null).Execute();
            // Each branch below adds exactly one cell through this value and returns it, so the
            // gadget shows the header plus one content cell.
            var table = new StyledTable().AddHeaderRow().AddHeaderCell("Build Artifacts").AddRow();

            // Users without Artifacts_View for this application see a single italic message
            // instead of the list.
            if (!WebUserContext.CanPerformTask(SecuredTask.Artifacts_View, null, context.ApplicationId, null, null))
            {
                table.AddCell(new SimpleHtml.I("Not authorized to view artifacts."));
                return table;
            }

            if (artifacts.Any())
            {
                // Groups are keyed by deployable name, with "(all deployables)" given to
                // CoalesceStr as the fallback, and SortedDictionary orders the groups by key.
                // Example: api.zip and web.zip under Web plus db.zip with a null deployable name
                // give two groups, (all deployables) holding db.zip and Web holding api.zip and
                // web.zip.
                var sortedByDeployable = new SortedDictionary<string, List<BuildArtifacts_Extended>>();
                foreach (var artifact in artifacts)
                {
                    List<BuildArtifacts_Extended> list = null;
                    // A group's list is created and added on its first artifact, so later
                    // artifacts of the same deployable append to that list.
                    if (!sortedByDeployable.TryGetValue(artifact.Deployable_Name.CoalesceStr("(all deployables)"), out list))
                    {
                        list = new List<BuildArtifacts_Extended>();
                        sortedByDeployable.Add(artifact.Deployable_Name.CoalesceStr("(all deployables)"), list);
                    }

                    list.Add(artifact);
                }

                var container = new SimpleHtml.Div { Class = "artifact-container" };
                var ul = new SimpleHtml.Ul();
                foreach (var deployableGroup in sortedByDeployable)
                {
                    // Sorting happens per group with culture-aware string.Compare, so artifacts
                    // within a deployable appear by name regardless of query order.
                    deployableGroup.Value.Sort((a, b) => string.Compare(a.Artifact_Name, b.Artifact_Name));

                    var innerList = new SimpleHtml.Ul();
                    innerList.Controls.Add(deployableGroup.Value.Select(r => BuildArtifactControl(r)).ToArray());

                    var deployableItem = new SimpleHtml.Li();
                    deployableItem.Controls.Add(
                        BuildDeployableTitleControl(deployableGroup.Key),
                        innerList
                    );

                    ul.Controls.Add(deployableItem);
                }

                container.Controls.Add(ul);

                table.AddCell(container);
            }
            else
            {
                table.AddCell(
                    new SimpleHtml.Element("em") { InnerText = "There are no artifacts associated with this build." }
                );
            }

            return table;
        }

        private Control BuildDeployableTitleControl(string deployableName)
        {
            return new SimpleHtml.Span(deployableName.CoalesceStr("(all deployables)"));
        }

        /// <summary>
        /// Builds one list item per artifact. Whether the file is on disk decides the CSS class,
        /// the icon variant and whether the download link shows.
        /// </summary>
        private Control BuildArtifactControl(BuildArtifacts_Extended artifact)
        {
            var item = new SimpleHtml.Li();

            string viewDetailsUrl = ArtifactDetailsPage.BuildUrl(artifact);
            string downloadUrl = WUtil.CreateDelegateWithArgs(WUtil.Builds.DownloadArtifact, "releaseNumber", artifact.Release_Number, "buildNumber", artifact.Build_Number, "deployableId", artifact.Deployable_Id.ToString(), "artifactName", artifact.Artifact_Name);
            string artifactFilePath = Util.Artifacts.GetFullArtifactPath(artifactsBasePath, artifact);

            bool fileExists = File.Exists(artifactFilePath);
            item.Class = fileExists ? "on-disk" : "not-on-disk";

            string fileSize;
            // Any exception from reading the size is swallowed and shown as "unknown size", so one
            // unreadable artifact does not stop the list from rendering.
            try
            {
                fileSize = Util.Files.GetShortFileSize(artifactFilePath);
            }
            catch
            {
                fileSize = "unknown size";
            }

            // The icon and the name both open the details page. The trailing brackets and download
            // link are hidden when the file is missing, since controls with Visible set to false
            // do not render.
            item.Controls.Add(
                new ModalHyperLink
                {
                    ImageUrl = string.Format("/resources/images/icons/artifacticon{0}.svg", fileExists ? "" : "-missing"),
                    NavigateUrl = viewDetailsUrl,
                    ToolTip = "View Artifact Details..."
                },
                new ModalHyperLink
                {
                    NavigateUrl = viewDetailsUrl,
                    ToolTip = "View Artifact Details...",
                    Text = artifact.Artifact_Name
                },
                new HtmlEncodedLiteral(string.Format(" - {0} - ", fileSize, artifact.Artifact_Name)),
                new LiteralControl("["),
                new ModalHyperLink
                {
                    NavigateUrl = viewDetailsUrl,
                    Text = "details",
                    ToolTip = "View Artifact Details..."
                },
                new LiteralControl("]"),
                new LiteralControl(" [") { Visible = fileExists },
                new SimpleHtml.A { Visible = fileExists, Href = downloadUrl, InnerText = "download" },
                new LiteralControl("]") { Visible = fileExists }
            );

            return item;
        }
    }
}
