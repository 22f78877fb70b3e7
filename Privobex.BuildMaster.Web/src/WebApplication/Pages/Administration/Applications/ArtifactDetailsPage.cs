/*
 * Shows the details of one build artifact in a modal, found by the build id and artifact name
 * taken from the query string. The build row is loaded lazily at most once and shared by the
 * application-level security check and the rendering code. When either the build or the artifact
 * cannot be found, the page answers 404 with a warning; otherwise it renders a property table, the
 * size on disk and action buttons. Two nested controls write an inline script after their own
 * markup, passing the artifact's identifiers to client-side widgets that locate the element by its
 * client id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers;
using static Privobex.PrivobexLib.Util;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using StyledTable = Privobex.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditBuilds)]
    [CanonicalUrl("/administration/artifacts/artifact")]
    internal sealed class ArtifactDetailsPage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// Lazy so the database lookup runs at most once per page instance, whichever of the
        /// security check or CreateChildControls touches it first; the lambda reads BuildId when
        /// first evaluated, not at construction.
        /// </summary>
        private readonly Lazy<Builds_Slim> getBuild;

        public ArtifactDetailsPage()
        {
            this.getBuild = new Lazy<Builds_Slim>(() => DB.Builds_GetBuildSlimById(this.BuildId));
        }

        [QueryStringArgument]
        public int BuildId { get; set; }
        [QueryStringArgument]
        public string ArtifactName { get; set; }

        /// <summary>
        /// Null when no build matches BuildId, so the application-scoped check then receives no
        /// application id.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getBuild.Value?.Application_Id;

        /// <summary>
        /// Argument names are taken with nameof so they bind back to the two query-string
        /// properties, e.g. BuildUrl(42, "Web") carries BuildId=42 and ArtifactName=Web.
        /// </summary>
        public static string BuildUrl(int buildId, string artifactName)
        {
            return HttpArgumentProvider.BuildUrl<ArtifactDetailsPage>(
                Arg(nameof(BuildId), buildId),
                Arg(nameof(ArtifactName), artifactName)
            );
        }

        protected override void CreateChildControls()
        {
            // Set before the lookup so the not-found response still has a title.
            this.Title = this.ArtifactName + " Artifact Details";

            var build = this.getBuild.Value;
            // A missing build skips the artifact lookup, and both cases end in the same not-found
            // branch.
            var artifact = build != null ? Artifact.GetArtifact(build.Build_Id, this.ArtifactName) : null;
            if (artifact == null)
            {
                // Sets a 404 status but still renders a warning and a Close button, so the modal
                // shows a message rather than an empty page.
                this.Context.Response.StatusCode = 404;
                this.MainContent.Add(
                    InfoBox.Warning("Artifact \"" + this.ArtifactName + "\" was not found."),
                    new ActionButtonContainer(new CloseModalButtonLink { InnerText = "Close" })
                );

                return;
            }

            var pathOnDisk = artifact.FullPath;
            var downloadUrl = ArtifactDownloadHandler.BuildUrl(artifact.ApplicationId, artifact.ReleaseNumber, artifact.BuildNumber, artifact.Name);

            // Cleared when the size lookup throws, which hides Download and Browse while the path
            // row is still shown.
            var canBrowse = true;
            string sizeString;
            try
            {
                sizeString = Util.Files.GetShortFileSize(pathOnDisk);
            }
            catch
            {
                // Any exception from reading the file size lands here, whether the file is missing
                // or unreadable.
                sizeString = "Not accessible or deleted";
                canBrowse = false;
            }

            // The Deployable row is hidden whenever the name is null or empty, and Purge is shown
            // only to users who can perform ManageSecurity.
            this.MainContent.Add(
                new StyledTable(
                    new StyledTableRow(
                        new B("Name:"),
                        this.ArtifactName
                    ),
                    new StyledTableRow(
                        new B("Application:"),
                        artifact.ApplicationName
                    ),
                    new StyledTableRow(
                        new B("Build:"),
                        artifact.ReleaseNumber + " Build " + artifact.BuildNumber
                    ),
                    new StyledTableRow(
                        new B("Deployable:"),
                        artifact.DeployableName ?? "(none)"
                    )
                    {
                        Visible = !string.IsNullOrEmpty(artifact.DeployableName)
                    },
                    new StyledTableRow(
                        new B("Created on:"),
                        WUtil.FormatUtcDateTime(artifact.Created)
                    ),
                    new StyledTableRow(
                        new B("Disk path:"),
                        pathOnDisk
                    ),
                    new StyledTableRow(
                        new B("Size on disk:"),
                        sizeString
                    ),
                    new StyledTableRow(
                        new B("Actions:"),
                        new ActionButtonContainer(
                            new ButtonLink(downloadUrl, "Download") { Visible = canBrowse },
                            new ArtifactFileBrowserButton
                            {
                                ApplicationId = artifact.ApplicationId,
                                ReleaseNumber = artifact.ReleaseNumber,
                                BuildNumber = artifact.BuildNumber,
                                ArtifactName = artifact.Name,
                                Visible = canBrowse
                            },
                            new ButtonLink(PurgeArtifactPage.BuildUrl(artifact.BuildId, artifact.Name), "Purge")
                            {
                                Class = "button solid red",
                                Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageSecurity)
                            }
                        )
                    )
                ),
                new ActionButtonContainer(new CloseModalButtonLink { InnerText = "Close" })
            );
        }

        /// <summary>
        /// A Browse button whose script finds its element by client id, so an id must always be
        /// rendered.
        /// </summary>
        private sealed class ArtifactFileBrowserButton : ButtonLink, IMandatoryClientIdPolicyContainer
        {
            public int? ApplicationId { get; set; }
            public string ReleaseNumber { get; set; }
            public string BuildNumber { get; set; }
            public string ArtifactName { get; set; }

            public ArtifactFileBrowserButton()
            {
                this.InnerText = "Browse";
                this.Class = "button solid grey";
            }

            /// <summary>
            /// Forces the id to be emitted even when no other policy would require it.
            /// </summary>
            bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

            /// <summary>
            /// Registers the client script that defines ArtifactFileBrowserButton.Initialize, which
            /// the inline script calls.
            /// </summary>
            protected override IEnumerable<ClientResource> GetClientResources() => new[] { ControlResources.ArtifactFileBrowserButton };

            /// <summary>
            /// Both render paths append the init script right after the button markup, so the
            /// element already exists when the script runs.
            /// </summary>
            public override void WriteHtml(SlimHtmlTextWriter writer)
            {
                base.WriteHtml(writer);
                this.PostRender(writer);
            }
            protected override void Render(System.Web.UI.HtmlTextWriter writer)
            {
                base.Render(writer);
                this.PostRender(writer);
            }

            /// <summary>
            /// String values are JavaScript-encoded inside single quotes; a null ReleaseNumber
            /// becomes an empty string, and a null ApplicationId interpolates as an empty string.
            /// </summary>
            private void PostRender(TextWriter writer)
            {
                writer.Write("<script type=\"text/javascript\">");
                writer.Write("ArtifactFileBrowserButton.Initialize({");
                writer.Write($"applicationId: '{this.ApplicationId}',");
                writer.Write("releaseNumber: '" + HttpUtility.JavaScriptStringEncode(this.ReleaseNumber ?? string.Empty) + "',");
                writer.Write("buildNumber: '" + HttpUtility.JavaScriptStringEncode(this.BuildNumber) + "',");
                writer.Write("artifactName: '" + HttpUtility.JavaScriptStringEncode(this.ArtifactName) + "',");
                writer.Write("elementId: '" + this.ClientID + "'");
                writer.Write("});");
                writer.Write("</script>");
            }
        }
        /// <summary>
        /// A div turned into a client-side file tree for the artifact by the script written after
        /// it.
        /// </summary>
        private sealed class ArtifactFiles : Div
        {
            private readonly string pathOnDisk;
            private readonly Artifact artifact;

            public ArtifactFiles(Artifact artifact, string pathOnDisk)
            {
                this.artifact = artifact;
                this.pathOnDisk = pathOnDisk;
                // Needed because the script selects the div by '#' plus its client id.
                this.IsIdRequired = true;
            }

            protected override IEnumerable<ClientResource> GetClientResources() => new[] { ControlResources.inedobm_filetree };
            /// <summary>
            /// When the path is not an existing file, the control hides itself and both render
            /// methods then write nothing, not even the script.
            /// </summary>
            protected override void Initialize()
            {
                // if the file doesn't exist on disk, don't show
                if (!File.Exists(this.pathOnDisk))
                    this.Visible = false;
            }

            public override void WriteHtml(SlimHtmlTextWriter writer)
            {
                if (!this.Visible)
                    return;

                base.WriteHtml(writer);
                this.RenderCommon(writer);
            }
            protected override void Render(HtmlTextWriter writer)
            {
                if (!this.Visible)
                    return;

                base.Render(writer);
                this.RenderCommon(writer);
            }
            private void RenderCommon(TextWriter writer)
            {
                writer.Write("<script type=\"text/javascript\">");
                writer.Write("$(function(){");
                // The client id is substituted into the {0} placeholder of the jQuery selector.
                writer.Write("$('#{0}').inedobm_artifactfiletreebrowser(", this.ClientID);
                // Serialized as one object with the properties ApplicationId, ReleaseNumber,
                // BuildNumber and Name, passed as the plugin's single argument.
                JavaScript.WriteJson(writer, new { this.artifact.ApplicationId, this.artifact.ReleaseNumber, this.artifact.BuildNumber, this.artifact.Name });
                writer.Write(");});");
                writer.Write("</script>");
            }
        }
    }
}
