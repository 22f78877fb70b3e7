using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using static Privobex.PrivobexLib.Util;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Represents a widget that finds builds.
    /// </summary>
    internal sealed class BuildPicker : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// An id is required because the client script locates this field by its client id.
        /// </summary>
        private SimpleHiddenField hdnBuildNumber = new SimpleHiddenField { IsIdRequired = true };

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildPicker"/> class.
        /// </summary>
        public BuildPicker()
        {
            this.Controls.Add(this.hdnBuildNumber);
        }

        /// <summary>
        /// Gets or sets the application Id.
        /// </summary>
        public int ApplicationId { get; set; }
        /// <summary>
        /// Gets or sets a control that contains the filtering release number.
        /// </summary>
        public IMandatoryClientIdPolicyContainer ReleaseNumberControl { get; set; }
        /// <summary>
        /// Gets or sets the build number returned by the control.
        /// </summary>
        public string BuildNumber
        {
            get { return this.hdnBuildNumber.Value; }
            set { this.hdnBuildNumber.Value = value; }
        }

        /// <summary>
        /// Gets the resources required by the build picker.
        /// </summary>
        /// <returns>Client resources including the select2 library and the build picker custom code.</returns>
        public override IEnumerable<ClientResource> GetClientResources()
        {
            // A hidden picker loads no script.
            if (!this.Visible)
                return Enumerable.Empty<ClientResource>();

            return new JavascriptResource[]
            {
                new JavascriptResource(typeof(BuildPicker).Assembly, typeof(BuildPicker).GetResourcePath() + ".js", PrivobexLibWebCR.select2)
            };
        }
        /// <summary>
        /// Renders the contents of the control into the specified HTML-writer object.
        /// </summary>
        /// <param name="writer">Writer to which to render.</param>
        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            base.WriteHtml(writer);

            writer.WriteStartTag("script");
            writer.WriteAttribute("type", "text/javascript");
            // Calls the client BmBuildPicker function on document ready, with selectors for the
            // hidden field and the release control and the data URL for GetBuilds.
            writer.Write($"$(function(){{BmBuildPicker(");
            JavaScript.WriteJson(
                writer,
                new
                {
                    hfSelector = "#" + this.hdnBuildNumber.ClientID,
                    ddlSelector = "#" + this.ReleaseNumberControl?.ID,
                    dataSource = DynamicHttpHandling.GetJavascriptDataUrl((System.Func<int, string, object>)GetBuilds),
                    applicationId = this.ApplicationId
                }
            );
            writer.Write($");}});");
            writer.WriteEndTag();
        }

        /// <summary>
        /// Gets the builds for a given application and release.
        /// </summary>
        /// <param name="applicationId">Application.</param>
        /// <param name="releaseNumber">Release number.</param>
        /// <returns>All matching builds.</returns>
        [AjaxMethod]
        [ForceManualTaskValidation]
        private static object GetBuilds(int applicationId, string releaseNumber)
        {
            // The caller must have release-view rights for the requested application before any
            // builds are returned.
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ReleaseView, applicationId: applicationId);

            var builds = DB.Builds_GetBuilds(applicationId, releaseNumber);

            // A "None" entry with an empty id always comes first, so the selection can be cleared;
            // each build uses its number as both id and label.
            return new[] { new { id = "", text = "None" } }.Concat(
                from b in builds
                select new { id = b.Build_Number, text = b.Build_Number }
            );
        }
    }
}
