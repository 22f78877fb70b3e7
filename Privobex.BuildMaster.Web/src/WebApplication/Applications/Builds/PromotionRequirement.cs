/*
 * Shows one promotion requirement for a build and hosts the editor control for that requirement's
 * state. The Load handler reads rows in a fixed order. It loads the build before the requirement,
 * because the requirement lookup is keyed by the build's Workflow_Id together with the environment
 * id and sequence from the query string. It then sets the page title, initialises the editor with
 * the identifiers from the query string, and redirects back to the build page when the editor
 * reports a save.
 */
using System;
using System.Data;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [Tag("promotions")]
    public class PromotionRequirement : BuildMaster.Web.Controls.HereticalPageBase
    {
        /// <summary>
        /// Set during Load from stored-procedure results.
        /// </summary>
        private DataRow environment;
        private DataRow build;
        private DataRow promotionRequirement;

        /// <summary>
        /// Not assigned in this class; Load calls it, so it must already be set when Load runs.
        /// </summary>
        protected PromotionRequirementStateEditorHost ctlPromotionRequirementStateEditorContext;

        public PromotionRequirement()
        {
            // Wired here so that the rows and the editor are prepared during the page's Load
            // event.
            this.Load += new EventHandler(PromotionRequirement_Load);
        }

        private string ReleaseNumber => Request.QueryString["releaseNumber"];
        private string BuildNumber => Request.QueryString["buildNumber"];
        private int PromotionRequirementSeq => this.parseQueryStringId("promotionRequirementSeq");

        void PromotionRequirement_Load(object sender, EventArgs e)
        {
            this.environment = StoredProcs.Environments_GetEnvironment(this.EnvironmentId).ExecuteDataRow();
            this.build = StoredProcs.Builds_GetBuild(this.ApplicationId, this.ReleaseNumber, this.BuildNumber).ExecuteDataRow();
            // The build row supplies the workflow id, so the build must load before this lookup
            // and must exist.
            this.promotionRequirement = StoredProcs.PromotionRequirements_GetPromotionRequirement((int)this.build["Workflow_Id"], this.EnvironmentId, this.PromotionRequirementSeq).ExecuteDataRow();

            this.Title = this.promotionRequirement["PromotionRequirement_Name"].ToString();

            // Passes the same identifiers the page read from the query string, so the editor works
            // on the requirement this page shows.
            this.ctlPromotionRequirementStateEditorContext.Initialize(ApplicationId, ReleaseNumber, BuildNumber, EnvironmentId, PromotionRequirementSeq);
            // After a save, the browser goes to the build page with releaseNumber and buildNumber
            // as query arguments.
            this.ctlPromotionRequirementStateEditorContext.ExtensionSaved += (_s, _e) => Response.Redirect(WUtil.RoutedUrl<Build>(this.ApplicationId, "releaseNumber=" + ReleaseNumber, "buildNumber=" + BuildNumber));
        }

        protected override SecuredTask[] TasksPerformed => new[] { SecuredTask.DisplayPromotionInformation };

        /// <summary>
        /// int.Parse throws if environmentId is missing or not numeric.
        /// </summary>
        protected override int EnvironmentId => int.Parse(this.Request.QueryString["environmentId"]);
    }
}
