/*
 * Suggests instance names for the configuration file chosen in the component's
 * ConfigurationFileName property. It lists the application's configuration files and finds the
 * chosen one. It then loads that single file and yields the names of its instances. One database
 * context serves both queries and is disposed when enumeration ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility.SecureResources;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility;

internal sealed class InstanceNameSuggestionProvider : ISuggestionProvider
{
    public async IAsyncEnumerable<string> GetSuggestionsAsync(Privobex.Extensibility.IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var configFileName = config["ConfigurationFileName"];
        // Both a chosen file name and an application ID are required; otherwise nothing is
        // yielded.
        if (string.IsNullOrEmpty(configFileName) || config is not IResourceResolutionContext || ((IResourceResolutionContext)config).ApplicationId == null)
            yield break;

        using var db = new DB.Context();

        var configFiles = await db.ConfigurationFiles_GetConfigurationFilesAsync(((IResourceResolutionContext)config).ApplicationId).ConfigureAwait(false);
        // This matches against the same name-or-path value the file name suggestions yield,
        // ignoring case, so "web.config" finds "Web.Config". The first match wins, and no match
        // ends the sequence.
        var configFile = configFiles.ConfigurationFiles_Extended.FirstOrDefault(cf => string.Equals(configFileName, cf.ConfigurationFile_Name ?? cf.FilePath_Text, StringComparison.OrdinalIgnoreCase));
        if (configFile == null)
            yield break;

        var inst = await db.ConfigurationFiles_GetConfigurationFileAsync(configFile.ConfigurationFile_Id, false).ConfigureAwait(false);

        foreach (var i in inst.ConfigurationFileInstances_Extended.Select(i => i.Instance_Name))
            yield return i;
    }
}
