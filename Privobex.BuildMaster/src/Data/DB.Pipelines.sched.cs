using System.Data;
using System.Linq;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The older pipelines stored in the Pipelines table.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.Pipelines> Pipelines_GetPipelines() => Context.Default.Pipelines_GetPipelines().ToList();
        public static Tables.Pipelines Pipelines_GetPipeline(int? Pipeline_Id) => Context.Default.Pipelines_GetPipeline(Pipeline_Id);

        public sealed partial class Context
        {
            public IEnumerable<Tables.Pipelines> Pipelines_GetPipelines()
                => this.EnumerateTable<Tables.Pipelines>("Pipelines_GetPipelines", []);

            /// <summary>The pipeline with the id; null when there is none.</summary>
            public Tables.Pipelines Pipelines_GetPipeline(int? Pipeline_Id)
                => this.EnumerateTable<Tables.Pipelines>("Pipelines_GetPipeline", [new("@Pipeline_Id", DbType.Int32, -1, ParameterDirection.Input, Pipeline_Id)]).FirstOrDefault();
        }
    }
}
