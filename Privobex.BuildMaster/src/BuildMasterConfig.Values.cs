using System.Runtime.CompilerServices;

namespace Privobex.BuildMaster;

// The typed readers and writers of each settings class: values are stored as invariant text and
// read back through ConfigValueConverter.
public static partial class BuildMasterConfig
{
    private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
    private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);

    public static partial class Agents
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Artifacts
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Diagnostics
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Extensions
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class InfrastructureSync
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Licensing
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Onboarding
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Proxy
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Retention
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Saml
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Service
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class ServiceUrls
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Smtp
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class System
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Updates
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }

    public static partial class Web
    {
        private static T? ReadValue<T>([CallerMemberName] string? key = null) where T : struct => ConfigValueConverter.Parse<T>(ReadValue(key));
        private static void WriteValue<T>(T value, [CallerMemberName] string? key = null) => WriteValue(ConfigValueConverter.Format(value), key);
    }
}
