using System;
using System.Collections.Generic;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Extensibility.Operations
{
    /// <summary>
    /// Represents a reverse converted PSOperation, essentially a legacy operation artifact.
    /// </summary>
    internal interface IConvertedOperation
    {
        /// <summary>
        /// Gets the type of the original operation.
        /// </summary>
        Type OperationType { get; }
        /// <summary>
        /// Gets the converted argument.
        /// </summary>
        string DefaultArgument { get; }
        /// <summary>
        /// Gets the converted server id.
        /// </summary>
        int? ServerId { get; }
        /// <summary>
        /// Gets a dictionary of converted named arguments.
        /// </summary>
        IDictionary<string, string> GetNamedArguments();
        /// <summary>
        /// Gets a dictionary of converted output variables.
        /// </summary>
        IDictionary<string, RuntimeVariableName> GetOutputArguments();
    }
}
