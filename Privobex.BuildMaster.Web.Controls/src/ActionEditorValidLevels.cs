/*
 * Three severity levels for an action editor's validation outcome.
 */
namespace Privobex.BuildMaster.Web.Controls
{
    public enum ActionEditorValidLevels
    {
        Valid,
        Warning,
        Error
    }
}
