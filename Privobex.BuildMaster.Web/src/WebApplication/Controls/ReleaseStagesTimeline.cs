using System.Linq;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// The stages of the release's pipeline in order, each listing the release's active builds
    /// whose latest deployment reached it; builds not yet deployed to any stage come first.
    /// </summary>
    internal sealed class ReleaseStagesTimeline : SimpleVirtualCompositeControl
    {
        public ReleaseStagesTimeline(ReleaseModel model)
        {
            var list = new Ul { Class = "release-stages-timeline" };
            this.Controls.Add(list);

            var stages = model.Pipeline?.Stages?.Select(s => s.Name).ToList() ?? [];
            var builds = model.ActiveBuilds;

            var undeployed = builds.Where(b => b.Latest_PipelineStage_Name == null || !stages.Contains(b.Latest_PipelineStage_Name)).ToList();
            if (undeployed.Count > 0)
                list.Controls.Add(CreateStage("(not deployed)", undeployed));

            foreach (var stage in stages)
                list.Controls.Add(CreateStage(stage, builds.Where(b => b.Latest_PipelineStage_Name == stage)));
        }

        private static Li CreateStage(string name, System.Collections.Generic.IEnumerable<Data.Tables.Builds_Extended> builds)
        {
            var item = new Li(new Div(name) { Class = "stage-name" });
            foreach (var build in builds)
                item.Controls.Add(new Div(new A(BuildOverviewPage.BuildUrl(build), "#" + build.Build_Number)) { Class = "stage-build" });
            return item;
        }
    }
}
