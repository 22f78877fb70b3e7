using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Pipelines.XML;

namespace Privobex.BuildMaster;

partial class API
{
    partial class Pipelines
    {
        /// <summary>The older pipeline calls, run on the context (and in its transaction).</summary>
        public static PipelinesInContext WithContext(DB.Context context) => new(context);

        public sealed class PipelinesInContext
        {
            private readonly DB.Context context;

            internal PipelinesInContext(DB.Context context) => this.context = context ?? throw new ArgumentNullException(nameof(context));

            /// <summary>
            /// Stores the pipeline as XML in the Pipelines table under the application, marked active or
            /// not, and returns its id.
            /// </summary>
            public int CreatePipeline(Pipeline pipeline, int applicationId, bool active)
            {
                if (string.IsNullOrEmpty(pipeline.Name))
                    throw new ArgumentException("Pipeline must have a name.", nameof(pipeline));

                pipeline.Active = active;
                return this.context.Pipelines_CreatePipeline(pipeline.Name, applicationId, XmlPipelineWriter.Write(pipeline)).Value;
            }
        }
    }
}
