/*
 * Returns the ID of the application attached to the BuildMaster evaluation context, rejecting any
 * other kind of context with NotSupportedException.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Applications
{
    [ScriptAlias("ApplicationId")]
    [Description("ID of the current application")]
    [Tag("applications")]
    public sealed class ApplicationIdVariableFunction : ScalarVariableFunction
    {
        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            if (!(context is Privobex.BuildMaster.IBuildMasterContext bmContext))
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this function");

            // ApplicationId is nullable, so a context without an application yields a null result
            // rather than an error.
            return bmContext.ApplicationId;
        }
    }
}
