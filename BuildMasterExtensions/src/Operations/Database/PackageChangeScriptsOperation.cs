/*
 * Keeps the Create-DatabaseUpdater script alias resolvable while doing no work: executing it logs
 * an error naming the replacement operation and returns a completed task. It implements
 * ICustomArgumentMapper so that a script can pass any arguments, named or positional. All incoming
 * arguments are discarded, and nothing is returned to the caller through out arguments.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Mapping;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations.Database
{
    /// <summary>
    /// Stub operation that performs no functions other than warning.
    /// </summary>
    /// <seealso cref="Privobex.Extensibility.Operations.ExecuteOperation" />
    /// <seealso cref="Privobex.ExecutionEngine.Mapping.ICustomArgumentMapper" />
    [Undisclosed]
    [System.Obsolete]
    [ScriptAlias("Create-DatabaseUpdater")]
    [DisplayName("Obsolete: Build Database Updater Executable")]
    [Description("Stub operation that performs no functions other than warning.")]
    public sealed class PackageChangeScriptsOperation : ExecuteOperation, ICustomArgumentMapper
    {
        /// <summary>
        /// Empty setters discard whatever the script passes, so old scripts bind without errors
        /// about unknown arguments.
        /// </summary>
        RuntimeValue ICustomArgumentMapper.DefaultArgument { set { } }
        System.Collections.Generic.IReadOnlyDictionary<string, RuntimeValue> ICustomArgumentMapper.NamedArguments { set { } }
        /// <summary>
        /// Each read returns a new empty dictionary and the setter ignores its value, so no out
        /// argument ever reaches the caller.
        /// </summary>
        System.Collections.Generic.IDictionary<string, RuntimeValue> ICustomArgumentMapper.OutArguments { get { return new System.Collections.Generic.Dictionary<string, RuntimeValue>(); } set { } }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        /// <param name="context">Operation execution context.</param>
        public override Task ExecuteAsync(IOperationExecutionContext context)
        {
            // Logs an error but does not throw; the completed task is returned immediately.
            this.LogError("This operation has been deprecated in favor of the SqlServer::Bundle-SqlScripts operations. See https://sqlbundler.example/docs for more information.");
            return Complete;
        }
        /// <summary>
        /// Gets a rich description of the operation.
        /// </summary>
        /// <param name="config">Operation configuration.</param>
        /// <returns>
        /// Rich description.
        /// </returns>
        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            // Fixed text; the configuration is not read at all.
            return new ExtendedRichDescription(
                new RichDescription("OBSOLETE: Package Change Scripts"),
                new RichDescription("Stub operation that performs no functions other than warning.")
            );
        }
    }
}
