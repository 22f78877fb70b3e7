using System.Runtime.CompilerServices;

namespace Privobex.BuildMaster;

// The switches the global assets tabs read: the older script library's tab, and the newer
// application navigation (its "All Scripts" tab); each is off unless set.
public static partial class BuildMasterConfig
{
    public static partial class Legacy
    {
        [Undisclosed]
        public static bool Scripts => ReadValue<bool>() ?? false;
    }

    public static partial class PreviewFeatures
    {
        [Undisclosed]
        public static bool EnableNewApplicationNavigation => ReadValue<bool>() ?? false;

        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct
        {
            ArgumentNullException.ThrowIfNull(key);
            return ConfigValueConverter.Parse<T>(BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.PreviewFeatures) + "." + key));
        }
    }
}
