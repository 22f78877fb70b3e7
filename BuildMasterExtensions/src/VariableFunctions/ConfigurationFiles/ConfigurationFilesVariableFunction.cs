/*
 * Lists the file paths of each configuration file defined for an application. A given application
 * name is looked up in the application cache; otherwise the context's application id is used. If
 * there is no id, the list is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.ConfigurationFiles;

[ScriptAlias("ConfigurationFiles")]
[Description("list configuration files defined for an application")]
[Tag("configuration-files")]
public sealed class ConfigurationFilesVariableFunction : VectorVariableFunction
{
    [VariableFunctionParameter(0, Optional = true)]
    [Description("The name of the application.")]
    [ScriptAlias("appName")]
    public string? ApplicationName { get; set; }

    protected override IEnumerable EvaluateVector(IVariableFunctionContext context)
    {
        if (context is not IBuildMasterContext bmContext)
            throw new NotSupportedException("An instance of IBuildMasterContext is required for this function");

        int? appId;

        if (this.ApplicationName is not null)
            appId = ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;
        else
            appId = bmContext.ApplicationId;

        // An unknown application name also ends here, so a misspelled name returns an empty list
        // rather than an error.
        if (appId is null)
            return Enumerable.Empty<string>();

        return DB.ConfigurationFiles_GetConfigurationFiles(appId)
            .ConfigurationFiles_Extended
            .Select(f => f.FilePath_Text);
    }
}
