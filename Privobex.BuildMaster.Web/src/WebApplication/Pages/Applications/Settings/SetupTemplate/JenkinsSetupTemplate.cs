/*
 * Describes a setup for importing Jenkins builds. Only the "Jenkins" extension is required, and
 * the checklist has six rows: a connection credential, the $JenkinsJobName variable, a Release
 * pipeline, the Default release template, and Import and Deploy plans. Unlike the CI/CD templates,
 * it adds no build trigger, issue source or configuration file row.
 */
using System.Collections.Generic;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings.SetupTemplate
{
    internal sealed class JenkinsSetupTemplate : SetupTemplate
    {
        protected override IEnumerable<string> RequiredExtensionNames => new[]
        {
            "Jenkins"
        };

        protected override string TemplateDescription => "This Privobex-developed template provides you with quick access to recommended settings for importing Jenkins builds into BuildMaster applications. ";

        protected override string TemplateName => "Jenkins Build Importer";

        protected override string NextStepsTitle => "Import your first Jenkins Build";

        protected override void AddSettings()
        {
            this.AddConnectionSetting("Jenkins Server", "Jenkins", "Jenkins","provide credentials and url for a connection to a Jenkins server");
            // The variable row looks up JenkinsJobName, ignoring case, among the variables loaded
            // for this application. When it is absent, the row warns "$JenkinsJobName must be
            // created to determine which project to import artifacts from."
            this.AddVariableSetting("Job Name", "JenkinsJobName", "determine which project to import artifacts from");
            this.AddPipelineSetting("Release", "import artifacts from the configured Jenkins server, then deploy to a series of targets automatically or after approvals");
            this.AddReleaseTemplateSetting("Variable Prompts", "Default", "prompt for additional configuration, such as a Jenkins build nubmer when creating BuildMaster builds or releases");
            this.AddPlansSetting("Import", "import artifacts from the configured Jenkins server");
            this.AddPlansSetting("Deploy", "deploy artifacts to the targets configured in the pipeline");
        }
    }
}
