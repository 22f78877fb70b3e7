/*
 * Suggests pipeline identifiers, narrowed by the ApplicationName value in the configuration. With
 * no application name, only global pipelines are listed; with one, the pipelines that application
 * can reach are listed. Each pipeline becomes an app-relative id string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls.Plugins;
using Privobex.Extensibility;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using Privobex.Web.Controls.SimpleHtml;
using System.Runtime.CompilerServices;
using Privobex.BuildMaster.Pipelines;

namespace Privobex.BuildMaster.Extensibility
{
    internal sealed class PipelineNameSuggestionProvider : ISuggestionProvider
    {
        public IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, CancellationToken cancellationToken)
        {
            // A non-string value here throws InvalidCastException, while a null value selects the
            // global list.
            var recent = (string)config["ApplicationName"];
            var pipelines = (recent == null ? PipelineCache.GetGlobalPipelines() : PipelineCache.GetPipelinesAccessibleToApplication(new ApplicationId(recent)));
            return pipelines.Select(p => p.ToAppRelativeId()).ToAsyncEnumerable();
        }
    }
}
