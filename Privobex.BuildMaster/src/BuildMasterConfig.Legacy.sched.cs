namespace Privobex.BuildMaster;

public static partial class BuildMasterConfig
{
    public static partial class Legacy
    {
        /// <summary>Whether the older build schedules triggered by source control commits can be created.</summary>
        [Undisclosed]
        public static bool ScmTriggers
        {
            get => ReadValue<bool>() ?? false;
            set => WriteValue(value);
        }
    }
}
