/*
 * Severity of a validation result, from valid through warning to error.
 */
namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public enum ValidationLevels
    {
        Valid,
        Warning,
        Error
    }
}
