/*
 * Holds fixed category label strings for actions as compile-time constants in one internal static
 * class.
 */
namespace Privobex.BuildMaster.Extensibility.Actions
{
    internal static class StandardActionCategoryNames
    {
        public const string Artifacts = "Artifacts";
        public const string Configuration = "Configuration";
        public const string Files = "Files";
        public const string General = "General";
        /// <summary>
        /// Identifiers use underscores where the stored label has a space.
        /// </summary>
        public const string Issue_Tracking = "Issue Tracking";
        public const string Source_Control = "Source Control";
        public const string Testing = "Testing";
    }
}
