/*
 * Defines a modal page that takes an application, release number, build number and environment ID
 * through its URL. It reports the environment ID to the environment-scope interface and adds no
 * controls of its own.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [ModalPage]
    [Tag("approvals")]
    [ApplicationCanonicalUrl("/builds/approve")]
    [SecuredTaskRequired(SecuredTask.DeployApplication)]
    internal sealed class ApproveBuildPage : BuildPageBase, IScopedByEnvironment
    {
        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        /// <summary>
        /// This explicit interface implementation turns the query-string int into the nullable int
        /// that the interface expects.
        /// </summary>
        int? IScopedByEnvironment.EnvironmentId => this.EnvironmentId;

        public static string BuildUrl(int applicationId, string releaseNumber, string buildNumber, int environmentId)
        {
            return BuildBaseUrl<ApproveBuildPage>(applicationId, Arg("ReleaseNumber", releaseNumber), Arg("BuildNumber", buildNumber), Arg("EnvironmentId", environmentId));
        }

        /// <summary>
        /// This is left empty, so the page renders nothing beyond what its base class provides.
        /// </summary>
        protected override void CreateChildControls()
        {
        }
    }
}
