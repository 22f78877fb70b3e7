using System.Runtime.CompilerServices;

namespace Privobex.BuildMaster;

// Switches for the older features (deployables and the pages around them) that a server upgraded
// from an older version may still use; each is off unless set.
public static partial class BuildMasterConfig
{
    public static partial class Legacy
    {
        [Undisclosed]
        public static bool Deployables
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }

        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);

        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            return BuildMasterConfiguration.GetValue(nameof(BuildMasterConfig.Legacy) + "." + key);
        }

        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            ArgumentNullException.ThrowIfNull(key);
            BuildMasterConfiguration.SetValue(nameof(BuildMasterConfig.Legacy) + "." + key, value);
            BuildMasterConfig.InvalidateCache();
        }
    }
}
