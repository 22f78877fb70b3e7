/*
 * Returns the name of the application attached to the evaluation context, or an empty string when
 * there is none. A non-BuildMaster context raises NotSupportedException.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Application
{
    [ScriptAlias("ApplicationName")]
    [Description("name of the current application")]
    [Tag("applications")]
    public sealed class ApplicationNameVariableFunction : ScalarVariableFunction
    {
        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var bmContext = context as Privobex.BuildMaster.IBuildMasterContext;
            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this function");

            // The null-conditional lookup means an ID with no cached application also yields an
            // empty string instead of throwing.
            if (bmContext.ApplicationId != null)
                return ApplicationCache.GetApplication(bmContext.ApplicationId.Value)?.Application_Name ?? string.Empty;
            
            return string.Empty;
        }
    }
}
