/*
 * Sets up the same nine-row CI/CD checklist as the GitHub template, but for GitLab. The template
 * counts as applied only when extensions named "GitLab" and "Windows SDK" are both found, ignoring
 * case. AddSettings queues rows for a GitLab connection credential, a Release pipeline, the
 * Default release template, Build, Deploy and Tag plans, a GitLab build trigger, an issue source
 * and a configuration file. The base class renders them in that call order.
 */
using System.Collections.Generic;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings.SetupTemplate
{
    internal sealed class GitLabSetupTemplate : SetupTemplate
    {
        protected override IEnumerable<string> RequiredExtensionNames => new[]
        {
            "GitLab",
            "Windows SDK"
        };

        protected override string TemplateDescription => "This Privobex-developed template provides you with quick access to recommended settings for an application using CI/CD with GitLab for source control and issue tracking. ";

        protected override string TemplateName => "GitLab CI/CD Application";

        protected override string NextStepsTitle => "Create your first BuildMaster Build";

        protected override void AddSettings()
        {
            // The credential lookup uses the third argument, "GitLab", as the name. Without such a
            // credential, the first row becomes a warning telling the user to configure it.
            this.AddConnectionSetting("GitLab Connection", "GitLab", "GitLab", "provide credentials, organization, and repository name url for a connection GitLab.com or a private GitLab server");
            this.AddPipelineSetting("Release", "gets source by configured branch, builds and tests artifacts, then deploys to a series of targets automatically or after approvals and creates a tag in the repository");
            this.AddReleaseTemplateSetting("Variable Prompts", "Default", "prompt for additional configuration, such as a $Branch when creating BuildMaster builds or releases");
            this.AddPlansSetting("Build", "get source code by branch from GitLab, run unit tests, and create artifacts");
            this.AddPlansSetting("Deploy", "deploy artifacts to the targets configured in the pipeline");
            this.AddPlansSetting("Tag", "adds a tag to the commit");
            this.AddBuildTriggerSetting("GitLab", "automatically triggers a build in an application when a commit gets pushed to a GitLab repository");
            this.AddIssueSourceSetting("synchronizes issues associated with the release, either from GitLab or another source");
            this.AddConfigFileSetting();
        }
    }
}
