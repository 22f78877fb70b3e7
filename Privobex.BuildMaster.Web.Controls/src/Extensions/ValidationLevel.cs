/*
 * Three validation results with implicit values Valid 0, Warning 1, Error 2.
 */
namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public enum ValidationLevel
    {
        Valid,
        Warning,
        Error
    }
}
