/*
 * Holds the persisted settings for what a resource monitor does when it detects a change. Which
 * properties matter depends on TriggerAction: for example, PipelineFilter applies to pipeline
 * builds, and ScriptName applies to ad hoc builds and script runs. GetDescription summarizes only
 * the action and its pipeline or script name, and ToString returns that text.
 */
using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.ResourceMonitors
{
    public sealed class ResourceMonitorTrigger
    {
        [Persistent]
        public TriggerAction TriggerAction { get; set; }
        [Persistent]
        public string PipelineFilter { get; set; }
        [Persistent]
        public string NewReleaseNumberPattern { get; set; }
        [Persistent]
        public string NewReleasePipeline { get; set; }
        [Persistent]
        public string ScriptName { get; set; }
        [Persistent]
        public string ServerName { get; set; }
        [Persistent]
        public string DockerRepository { get; set; }
        [Persistent]
        public ReleaseMatching? ReleaseMatching { get; set; }
        [Persistent]
        public string ReleaseMatchNumber { get; set; }
        [Persistent]
        public string ReleaseMatchPipeline { get; set; }

        public override string ToString()
        {
            return this.GetDescription().ToString();
        }

        public RichDescription GetDescription()
        {
            // CreateReleaseBuild names nothing. Nothing, and any value not listed here, falls to
            // the last arm and reads "Nothing (Disabled)".
            return this.TriggerAction switch
            {
                TriggerAction.CreateReleaseBuild => new RichDescription("Create Build in Release"),
                TriggerAction.CreatePipelineBuild => new RichDescription("Create Build with Pipeline ", new Hilite(this.PipelineFilter)),
                TriggerAction.CreateAdHocBuild => new RichDescription("Create Build with Script ", new Hilite(this.ScriptName)),
                TriggerAction.ExecuteScript => new RichDescription("Execute Script ", new Hilite(this.ScriptName)),
                _ => new RichDescription("Nothing (Disabled)"),
            };
        }
    }
}
