/*
 * Base page for pipeline pages: it takes PipelineId from the query string and loads that
 * pipeline's database row lazily. The Pipeline object is built from the same cached row, so every
 * member used in one request shares a single query and a single object. Changes made to that
 * object, such as masking, therefore stay in place for the rest of the page. The application scope
 * is taken from the same row.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    internal abstract class PipelinePage : BuildMasterSimplePage, IScopedByApplication
    {
        private Lazy<Privobex.BuildMaster.Pipelines.Pipeline> pipeline;
        private Lazy<Data.Tables.Pipelines> pipelineData;

        public PipelinePage()
        {
            // The factory reads PipelineId only when Value is first used. Touching either property
            // before the query string is bound would load pipeline 0.
            this.pipelineData = new Lazy<Data.Tables.Pipelines>(() => DB.Pipelines_GetPipeline(this.PipelineId));
            // This builds from pipelineData.Value rather than querying again, so the two views
            // always come from the same row.
            this.pipeline = new Lazy<Pipeline>(() => Pipeline.CreateFromTable(pipelineData.Value));
        }

        [QueryStringArgument]
        public int PipelineId { get; set; }

        protected Pipeline Pipeline => this.pipeline.Value;

        protected Data.Tables.Pipelines PipelineData => this.pipelineData.Value;

        int? IScopedByApplication.ApplicationId => this.pipelineData.Value.Application_Id;
    }
}
