/*
 * Renders a "Browse" button link and, right after its markup, an inline script that calls
 * ArtifactFileBrowserButton.Initialize with the application id, release, build and artifact name
 * plus the element's client id. Both rendering paths append the same script after the base markup.
 * The control always demands a client id, so the script has an element id to target.
 */
using System;
using System.Collections.Generic;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.Controls
{
    internal sealed class ArtifactFileBrowserButton : ButtonLink, IMandatoryClientIdPolicyContainer
    {
        public int ApplicationId { get; set; }
        public string ReleaseNumber { get; set; }
        public string BuildNumber { get; set; }
        public string ArtifactName { get; set; }

        public ArtifactFileBrowserButton()
        {
            this.InnerText = "Browse";
            this.Class = "button solid grey";
        }

        /// <summary>
        /// Forcing a client id here ensures ClientID has a value when it is written as elementId in
        /// PostRender.
        /// </summary>
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            return new ClientResource[] { ControlResources.ArtifactFileBrowserButton };
        }

        public override void WriteHtml(Privobex.Web.SlimHtmlTextWriter writer)
        {
            base.WriteHtml(writer);
            PostRender(writer);
        }
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            base.Render(writer);
            PostRender(writer);
        }

        private void PostRender(System.IO.TextWriter writer)
        {
            writer.Write("<script type=\"text/javascript\">");
            writer.Write("ArtifactFileBrowserButton.Initialize({");
            // ApplicationId is an int and is written as is; the string properties go through
            // JavaScriptStringEncode so quotes and backslashes in them are escaped inside the
            // single-quoted literals.
            writer.Write($"applicationId: '{this.ApplicationId}',");
            writer.Write($"releaseNumber: '{System.Web.HttpUtility.JavaScriptStringEncode(this.ReleaseNumber)}',");
            writer.Write($"buildNumber: '{System.Web.HttpUtility.JavaScriptStringEncode(this.BuildNumber)}',");
            writer.Write($"artifactName: '{System.Web.HttpUtility.JavaScriptStringEncode(this.ArtifactName)}',");
            writer.Write($"elementId: '{this.ClientID}'");
            writer.Write("});");
            writer.Write("</script>");
        }
    }
}
