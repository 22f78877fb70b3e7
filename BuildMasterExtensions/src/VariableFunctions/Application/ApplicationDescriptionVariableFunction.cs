/*
 * Resolves the description text of an application for use in script expressions, returning an
 * empty string whenever no application or description is found. An explicit appName argument takes
 * priority over the application attached to the evaluation context.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Application
{
    [ScriptAlias("ApplicationDescription")]
    [Description("description of the current or specified application")]
    [Tag("applications")]
    public sealed class ApplicationDescriptionVariableFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0, Optional = true)]
        [ScriptAlias("appName")]
        public string ApplicationName { get; set; }

        /// <summary>
        /// A BuildMaster context is required even when appName is given; an unknown name yields an
        /// empty string rather than an error.
        /// </summary>
        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var bmContext = context as Privobex.BuildMaster.IBuildMasterContext;
            
            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this function");

            if (!string.IsNullOrEmpty(this.ApplicationName))
                return ApplicationCache.GetApplication(this.ApplicationName)?.Application_Description ?? string.Empty;

            if (bmContext.ApplicationId.HasValue)
                return ApplicationCache.GetApplication(bmContext.ApplicationId.Value).Application_Description ?? string.Empty;

            return string.Empty;
        }
    }
}
