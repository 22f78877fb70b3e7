using System.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The older pipelines stored in the Pipelines table, saved back.
    /// </summary>
    public static partial class DB
    {
        public static void Pipelines_UpdatePipelineConfiguration(int? Pipeline_Id, string Pipeline_Configuration) => Context.Default.Pipelines_UpdatePipelineConfiguration(Pipeline_Id, Pipeline_Configuration);

        public sealed partial class Context
        {
            /// <summary>Replaces the pipeline's persisted-object XML.</summary>
            public void Pipelines_UpdatePipelineConfiguration(int? Pipeline_Id, string Pipeline_Configuration)
                => this.ExecuteNonQuery(
                    "Pipelines_UpdatePipelineConfiguration",
                    [
                        new("@Pipeline_Id", DbType.Int32, -1, ParameterDirection.Input, Pipeline_Id),
                        new("@Pipeline_Configuration", DbType.Xml, -1, ParameterDirection.Input, Pipeline_Configuration)
                    ]
                );
        }
    }
}
