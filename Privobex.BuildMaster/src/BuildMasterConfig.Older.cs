using System.ComponentModel;

namespace Privobex.BuildMaster;

// Settings of the older web application (its module, log-in and home pages), kept in the same
// settings store as the others.
public static partial class BuildMasterConfig
{
    public static partial class Diagnostics
    {
        [Undisclosed]
        public static int CeipEnabled
        {
            get => ReadValue<int>() ?? 0;
            set => WriteValue(value);
        }
    }

    public static partial class Extensions
    {
        [Undisclosed]
        [DefaultValue(true)]
        public static bool UseNewExtensionLoader
        {
            get => ReadValue<bool>() ?? true;
            set => WriteValue(value);
        }
    }

    public static partial class Onboarding
    {
        [Undisclosed]
        public static bool HideGettingStartedOnHomePage
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        [Undisclosed]
        public static string? TutorialApplicationName
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        [Undisclosed]
        public static bool FreeBookModalOpened
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
    }

    public static partial class System
    {
        [Undisclosed]
        public static bool SoftwareUpdateAvailable
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
    }

    public static partial class Service
    {
        [Undisclosed]
        public static bool RestartRequested
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
    }

    public static partial class Web
    {
        [Undisclosed]
        public static bool RestartRequested
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        [Description("The number of minutes a log-in lasts without a request.")]
        [DefaultValue(30)]
        public static TimeSpan FormsAuthenticationTimeout
        {
            get => TimeSpan.FromMinutes(ReadValue<int>() ?? 30);
            set => WriteValue((int)value.TotalMinutes);
        }
        [Undisclosed]
        public static bool AnonymousAuthenticationEnabled
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        [Undisclosed]
        [DefaultValue(1)]
        public static int UserDirectoryId
        {
            get => ReadValue<int>() ?? 1;
            set => WriteValue(value);
        }
    }
}
