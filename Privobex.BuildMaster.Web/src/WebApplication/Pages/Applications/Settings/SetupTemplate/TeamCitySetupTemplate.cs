/*
 * Sets up a checklist for importing TeamCity builds. The only required extension is "TeamCity",
 * and AddSettings queues seven rows: a connection credential, two variables ($TeamCityProjectName
 * and $TeamCityBuildConfiguration), a Release pipeline, the Default release template, and Import
 * and Deploy plans. No build trigger, issue source or configuration file row is added.
 */
using System.Collections.Generic;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings.SetupTemplate
{
    internal sealed class TeamCitySetupTemplate : SetupTemplate
    {
        protected override IEnumerable<string> RequiredExtensionNames => new[]
        {
            "TeamCity"
        };

        protected override string TemplateDescription => "This Privobex-developed template provides you with quick access to recommended settings for importing TeamCity builds into BuildMaster applications. ";

        protected override string TemplateName => "TeamCity Build Importer";

        protected override string NextStepsTitle => "Import your first TeamCity Build";

        protected override void AddSettings()
        {
            this.AddConnectionSetting("TeamCity Server", "TeamCity", "TeamCity", "provide credentials and url for a connection to a TeamCity server");
            // Each variable row searches the application's variable list separately, so one can
            // show as present while the other shows a warning that it must be created.
            this.AddVariableSetting("Project Name", "TeamCityProjectName", "determine which project to import artifacts from");
            this.AddVariableSetting("Build Configuration", "TeamCityBuildConfiguration", "determine which build configuration to use when importing");
            this.AddPipelineSetting("Release", "import artifacts from the configured TeamCity server, then deploy to a series of targets automatically or after approvals");
            this.AddReleaseTemplateSetting("Variable Prompts", "Default", "prompt for additional configuration, such as a TeamCity build nubmer when creating BuildMaster builds or releases");
            this.AddPlansSetting("Import", "import artifacts from the configured TeamCity server");
            this.AddPlansSetting("Deploy", "deploy artifacts to the targets configured in the pipeline");
        }
    }
}
