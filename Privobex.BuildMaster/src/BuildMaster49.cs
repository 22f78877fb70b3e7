/*
 * Exposes a static facade whose calls all go through one shim object, created by reflection from
 * the BuildMaster49.Shims assembly and bound dynamically. The shim returns untyped objects, which
 * the nested wrapper classes forward to property by property. Initialize and IsAvailable swallow
 * any failure, while the other methods let loading or binding errors reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster
{
    public static class BuildMaster49
    {
        public enum ScriptErrorLevel { Warning, Error }

        public sealed class ScriptErrorInfoWrapper
        {
            private readonly dynamic info;
            internal ScriptErrorInfoWrapper(object info) { this.info = info; }


            /// <summary>
            /// The dynamic level converts by its underlying number, so 0 maps to Warning and 1 to
            /// Error.
            /// </summary>
            public ScriptErrorLevel Level => (ScriptErrorLevel)this.info.Level;
            public int? LineNumber => this.info.LineNumber;
            public string Message => this.info.Message;

            public override string ToString() => this.info.ToString();
        }

        public sealed class ImportedPlanWrapper
        {
            private readonly dynamic importedPlan;
            internal ImportedPlanWrapper(object importedPlan) { this.importedPlan = importedPlan; }

            public string Script => this.importedPlan.Script;
            public ReadOnlyCollection<IMessage> Log => this.importedPlan.Log;
        }

        public sealed class ExecutionWrapper
        {
            private readonly dynamic executer;
            internal ExecutionWrapper(object executer) { this.executer = executer; }

            public Task ExecuteAsync() => this.executer.ExecuteAsync();
            public void Cancel() => this.executer.Cancel();
            /// <summary>
            /// Status is read through the shim factory, passing the wrapped executer, not from the
            /// executer itself.
            /// </summary>
            public object GetStatus() => ShimFactory.Value.GetExecutionStatusJsonData(this.executer);
        }

        public static void Initialize()
        {
            try
            {
                ShimFactory.Value.Initialize();
            }
            catch
            {
            }
        }

        public static ImportedPlanWrapper ImportDeploymentPlan(int planId) => new ImportedPlanWrapper(ShimFactory.Value.ImportDeploymentPlan(planId));

        public static ExecutionWrapper CreateExecuter(BuildExecutions_Extended execution) => new ExecutionWrapper(ShimFactory.Value.CreateExecuter(execution));

        public static bool IsAvailable()
        {
            try
            {
                // Any failure to load or call the shim reports false instead of throwing.
                return (bool)ShimFactory.Value.IsAvailable();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each element of the shim's result is wrapped, and ToList copies them at once, so the
        /// returned collection is a fixed snapshot.
        /// </summary>
        public static ReadOnlyCollection<ScriptErrorInfoWrapper> ValidatePlan(byte[] planData) => ((IEnumerable)ShimFactory.Value.ValidatePlan(planData)).Cast<dynamic>().Select(e => new ScriptErrorInfoWrapper(e)).ToList().AsReadOnly();

        public static string ExpandVariables(string text, IOperationExecutionContext context) => (string)ShimFactory.Value.ExpandVariables(text, context);

        /// <summary>
        /// The shim is built on first use; if that throws, Lazy keeps the exception and rethrows it
        /// on later calls.
        /// </summary>
        private static readonly Lazy<dynamic> ShimFactory = new Lazy<dynamic>(CreateShimFactory);
        /// <summary>
        /// Passing true makes GetType throw when the type is missing rather than returning null.
        /// </summary>
        private static dynamic CreateShimFactory() => Activator.CreateInstance(System.Reflection.Assembly.Load("BuildMaster49.Shims").GetType("Privobex.BuildMaster.Shims.ShimFactory", true));
        
    }
}
