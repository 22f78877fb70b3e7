/*
 * Suggests configuration file names for the application in the current resolution context. It
 * fetches the application's files once per enumeration and yields each file's name, or its file
 * path text when the name is null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility.SecureResources;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility;

internal sealed class ConfigurationFileNameSuggestionProvider : ISuggestionProvider
{
    public async IAsyncEnumerable<string> GetSuggestionsAsync(Privobex.Extensibility.IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Without a resolution context that carries an application ID there is nothing to look up,
        // so the sequence ends empty.
        if (config is not IResourceResolutionContext || ((IResourceResolutionContext)config).ApplicationId == null)
            yield break;

        var configFiles = await DB.ConfigurationFiles_GetConfigurationFilesAsync(((IResourceResolutionContext)config).ApplicationId);
        
        foreach (var cfgFile in configFiles.ConfigurationFiles_Extended.Select(cf => cf.ConfigurationFile_Name ?? cf.FilePath_Text))
            yield return cfgFile;
    }
}
