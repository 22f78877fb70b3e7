/*
 * Suggests pipeline stage names from ApplicationName and PipelineName in the configuration. When
 * both are set, the stages of that one pipeline are used. If either is null, or that pipeline
 * gives no stages, the code falls back to every global or application-accessible pipeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web;
using Privobex.Extensibility;
using Privobex.Web;
using Privobex.Serialization;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.Controls.Plugins;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using System.Runtime.CompilerServices;

namespace Privobex.BuildMaster.Extensibility
{
    internal sealed class PipelineStageSuggestionProvider : ISuggestionProvider
    {
        public IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, CancellationToken cancellationToken)
        {
            var appName = (string)config["ApplicationName"];
            var pipelineName = (string)config["PipelineName"];

            IEnumerable<PipelineStage> stages = null;
            if (appName != null && pipelineName != null)
            {
                // The null-conditional leaves stages null when the lookup has no Pipeline, which
                // sends control into the fallback below.
                stages = PipelineCache.GetPipeline(new ApplicationId(appName), pipelineName).Pipeline?.Stages;
            }
            if (stages == null)
            {
                var globalPipelines = (appName == null ? PipelineCache.GetGlobalPipelines() : PipelineCache.GetPipelinesAccessibleToApplication(new ApplicationId(appName)));
                stages = globalPipelines.SelectMany(p => p.Pipeline.Stages);
            }

            // Distinct keeps the first occurrence, so a stage named Testing in three pipelines
            // appears once.
            return stages.Select(s => s.Name).Distinct().ToAsyncEnumerable();
        }
    }
}
