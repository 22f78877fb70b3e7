using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Extensibility.Providers.UserDirectory;

namespace Privobex.BuildMaster.Web.Security;

partial class WebUserContext
{
    /// <summary>
    /// The older pages' user directory provider: the stored provider whose id the
    /// DirectoryProvider setting holds; null when none is set.
    /// </summary>
    public static UserDirectoryProviderBase Directory
        => CoreExConfig.DirectoryProvider > 0 ? Util.Providers.CreateProviderFromId<UserDirectoryProviderBase>(CoreExConfig.DirectoryProvider) : null;
}
