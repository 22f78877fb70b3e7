using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Privobex.BuildMaster;

// The web module's form: it has no host of its own, so the HTTP clients come from a service
// collection made here, as the agent program's host makes them.
public static partial class BuildMasterSdkConfig
{
    public static void Initialize()
    {
        var services = new ServiceCollection();
        services.AddHttpClient();
        services.AddHttpClient("no-cert-check", _ => { }).ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
        });
        Initialize(services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>());

        // A hybrid user directory finds the directories it combines by their stored ids.
        Privobex.Extensions.UserDirectories.HybridUserDirectory.DirectoryResolver = Factory.CreateUserDirectory;
        // The user context's current directory is the one users sign in with.
        PrivobexSdkConfig.CurrentUserDirectoryResolver = () => Web.Security.WebUserContext.CurrentUserDirectory;
        // The directory picker (hybrid directories) lists the stored directories.
        Privobex.Extensions.UserDirectories.UserDirectoryListEditor.UserDirectoryPicker.DirectoryLister
            = () => Data.DB.UserDirectories_GetDirectories().Select(d => new KeyValuePair<int, string>(d.UserDirectory_Id, d.UserDirectory_Name));
    }
}
