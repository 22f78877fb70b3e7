/*
 * Base for the report operations: it adds the Name property and seals ExecuteAsync, so every
 * derived report only logs an error and completes without throwing.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations.Reporting
{
    public abstract class ReportingOperationBase : ExecuteOperation
    {
        protected ReportingOperationBase()
        {
        }

        [ScriptAlias("Name")]
        [DisplayName("Report name")]
        public string OutputName { get; set; }

        public sealed override Task ExecuteAsync(IOperationExecutionContext context)
        {
            this.LogError("Build Reports are no longer supported as of BuildMaster 2022.");

            return Task.CompletedTask;
        }
    }
}
