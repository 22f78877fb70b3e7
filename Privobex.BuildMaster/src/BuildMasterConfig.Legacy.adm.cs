namespace Privobex.BuildMaster;

// What the last legacy feature detection run found: whether each legacy feature is in use (null
// when that run did not check it, or before any run), and the run itself.
public static partial class BuildMasterConfig
{
    public static partial class Legacy
    {
        /// <summary>The manual execution of the last legacy feature detection run.</summary>
        [Undisclosed]
        public static int? LastExecutionId
        {
            get => ReadValue<int>();
            set => WriteValue(value);
        }
        /// <summary>Whether legacy deployment plans are in use.</summary>
        [Undisclosed]
        public static bool DeploymentPlans
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        /// <summary>Whether servers on the legacy TCP or IIS agents are in use.</summary>
        [Undisclosed]
        public static bool? Agents
        {
            get => ReadValue<bool>();
            set => WriteValue(value);
        }
        /// <summary>Whether server groups or pools are in use.</summary>
        [Undisclosed]
        public static bool? ServerGroups
        {
            get => ReadValue<bool>();
            set => WriteValue(value);
        }
        /// <summary>Whether extension configuration profiles are in use.</summary>
        [Undisclosed]
        public static bool? ExtensionConfigurations
        {
            get => ReadValue<bool>();
            set => WriteValue(value);
        }
        /// <summary>Whether build importers are in use.</summary>
        [Undisclosed]
        public static bool? BuildImporters
        {
            get => ReadValue<bool>();
            set => WriteValue(value);
        }
        /// <summary>Whether source control providers are in use.</summary>
        [Undisclosed]
        public static bool? SourceControlProviders
        {
            get => ReadValue<bool>();
            set => WriteValue(value);
        }
        /// <summary>Whether URL build triggers are in use.</summary>
        [Undisclosed]
        public static bool? UrlTriggers
        {
            get => ReadValue<bool>();
            set => WriteValue(value);
        }
        /// <summary>Whether recurring build schedules are in use.</summary>
        [Undisclosed]
        public static bool? RecurringBuilds
        {
            get => ReadValue<bool>();
            set => WriteValue(value);
        }
        /// <summary>Whether issue tracking providers are in use.</summary>
        [Undisclosed]
        public static bool? IssueTrackingProviders
        {
            get => ReadValue<bool>();
            set => WriteValue(value);
        }
        /// <summary>Whether non-template (legacy configuration) variables are in use.</summary>
        [Undisclosed]
        public static bool? Variables
        {
            get => ReadValue<bool>();
            set => WriteValue(value);
        }
        /// <summary>Whether template variables are in use.</summary>
        [Undisclosed]
        public static bool? TemplateVariables
        {
            get => ReadValue<bool>();
            set => WriteValue(value);
        }
        /// <summary>Whether change controls are in use.</summary>
        [Undisclosed]
        public static bool ChangeControls
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
        /// <summary>Whether extensions without the Legacy suffix are in use.</summary>
        [Undisclosed]
        public static bool? Extensions
        {
            get => ReadValue<bool>();
            set => WriteValue(value);
        }
    }
}
