/*
 * Returns the name of the group that the context's application belongs to. It returns an empty
 * string when the context has no application or the application has no group name.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Application
{
    [ScriptAlias("ApplicationGroupName")]
    [Description("name of the current application group")]
    [Tag("applications")]
    public sealed class ApplicationGroupNameVariableFunction : ScalarVariableFunction
    {
        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var bmContext = context as Privobex.BuildMaster.IBuildMasterContext;
            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this function");

            // Only the context is consulted, because this function takes no argument naming an
            // application.
            if (bmContext.ApplicationId != null)
                return ApplicationCache.GetApplication(bmContext.ApplicationId.Value).ApplicationGroup_Name ?? string.Empty;

            return string.Empty;
        }
    }
}
