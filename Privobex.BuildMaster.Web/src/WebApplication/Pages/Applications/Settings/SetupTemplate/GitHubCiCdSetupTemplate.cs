/*
 * Configures the setup-template checklist for an application that builds from a GitHub repository.
 * The template counts as applied only when extensions named "GitHub" and "Windows SDK" are both
 * found. AddSettings lists nine rows: a connection credential, a Release pipeline, the Default
 * release template, Build, Deploy and Tag plans, a GitHub build trigger, an issue source and a
 * configuration file. The base class calls AddSettings during Initialize and shows the rows in the
 * order they are added here.
 */
using System.Collections.Generic;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings.SetupTemplate
{
    internal sealed class GitHubCiCdSetupTemplate : SetupTemplate
    {
        protected override IEnumerable<string> RequiredExtensionNames => new[]
        {
            "GitHub",
            "Windows SDK"
        };

        protected override string TemplateDescription => "This Privobex-developed template provides you with quick access to recommended settings for an application using CI/CD with GitHub for source control and issue tracking. ";

        protected override string TemplateName => "GitHub CI/CD Application";

        protected override string NextStepsTitle => "Create your first BuildMaster Build";

        protected override void AddSettings()
        {
            this.AddConnectionSetting("GitHub Connection", "GitHub", "GitHub", "provide credentials, organization, and repository name url for a connection GitHub.com or a private GitHub server");
            this.AddPipelineSetting("Release", "gets source by configured branch, builds and tests artifacts, then deploys to a series of targets automatically or after approvals and creates a tag in the repository");
            this.AddReleaseTemplateSetting("Variable Prompts", "Default", "prompt for additional configuration, such as a $Branch when creating BuildMaster builds or releases");
            this.AddPlansSetting("Build", "get source code by branch from GitHub, run unit tests, and create artifacts");
            this.AddPlansSetting("Deploy", "deploy artifacts to the targets configured in the pipeline");
            this.AddPlansSetting("Tag", "adds a tag to the commit");
            // The trigger row matches either a webhook or a repository monitor named "GitHub" that
            // belongs to this application, ignoring case, and links to the monitor if both exist.
            this.AddBuildTriggerSetting("GitHub", "automatically triggers a build in an application when a commit gets pushed to a GitHub repository");
            this.AddIssueSourceSetting("synchronizes issues associated with the release, either from GitHub or another source");
            this.AddConfigFileSetting();
        }
    }
}
