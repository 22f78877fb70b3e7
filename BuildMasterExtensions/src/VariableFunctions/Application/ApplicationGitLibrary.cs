/*
 * Reports which Git backend applies to an application, as the string "lilgit" or "libgit2". The
 * web-wide UseNewGitBackend setting is checked first and overrides any per-application setting.
 * Only when it is off is the application consulted, chosen by appName or else taken from the
 * context.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Application
{
    [ScriptAlias("ApplicationGitLibrary")]
    [Description("returns \"lilgit\" when thew new git library is configured for the specified application; otherwise \"libgit2\" is returned")]
    [Tag("applications")]
    public sealed class ApplicationGitLibrary : ScalarVariableFunction
    {
        [VariableFunctionParameter(0, Optional = true)]
        [ScriptAlias("appName")]
        public string ApplicationName { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var bmContext = context as Privobex.BuildMaster.IBuildMasterContext;

            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this function");

            var useNewGitBackend = BuildMasterConfig.Web.UseNewGitBackend;
            if (useNewGitBackend)
                return "lilgit";

            // An empty appName falls back to the context's application ID. A lookup that finds
            // nothing leaves app null, which the null-conditional check below treats as libgit2.
            var app = String.IsNullOrEmpty(this.ApplicationName) ?  ApplicationCache.GetApplication((ApplicationId)bmContext.ApplicationId) : ApplicationCache.GetApplication(this.ApplicationName);
            if (app?.ApplicationConfiguration.UseLilGit == true)
                return "lilgit";

            return "libgit2";
        }
    }
}
