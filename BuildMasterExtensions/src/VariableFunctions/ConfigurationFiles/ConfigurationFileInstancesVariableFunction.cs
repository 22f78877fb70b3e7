/*
 * Lists the instance names of one configuration file for an application, as a script vector
 * function. If an application name is given, the application is looked up through the application
 * cache; otherwise the id comes from the BuildMaster context. If neither gives an id, the result
 * is empty. The file name is matched case-insensitively against each file path of that
 * application, and the instances whose file id is among the matches are returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.ConfigurationFiles;

[ScriptAlias("ConfigurationFileInstances")]
[Description("list configuration file instances defined for an application")]
[Tag("configuration-files")]
public sealed class ConfigurationFileInstancesVariableFunction : VectorVariableFunction
{
    [VariableFunctionParameter(0)]
    [Description("The name of the configuration file.")]
    [ScriptAlias("configurationFileName")]
    public string? ConfigurationFileName { get; set; }

    [VariableFunctionParameter(1, Optional = true)]
    [Description("The name of the application.")]
    [ScriptAlias("appName")]
    public string? ApplicationName { get; set; }

    protected override IEnumerable EvaluateVector(IVariableFunctionContext context)
    {
        if (context is not IBuildMasterContext bmContext)
            throw new NotSupportedException("An instance of IBuildMasterContext is required for this function");

        int? appId;

        // A given name that no cached application has yields a null id and so an empty list,
        // rather than falling back to the context's application.
        if (this.ApplicationName is not null)
            appId = ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;
        else
            appId = bmContext.ApplicationId;

        if (appId == null)
            return Enumerable.Empty<string>();

        var allFiles = DB.ConfigurationFiles_GetConfigurationFiles(appId);

        // A null file name matches no path in this ordinal-ignore-case comparison, so the instance
        // list comes back empty.
        var fileIds = allFiles.ConfigurationFiles_Extended
            .Where(f => f.FilePath_Text.Equals(this.ConfigurationFileName, StringComparison.OrdinalIgnoreCase))
            .Select(f => f.ConfigurationFile_Id);

        return DB.ConfigurationFiles_GetConfigurationFileInstances(appId)
            .Where(i => fileIds.Contains(i.ConfigurationFile_Id))
            .Select(i => i.Instance_Name);
    }
}
