/*
 * The value of Any is 3, the bitwise OR of User (1) and Group (2).
 */
namespace Privobex.BuildMaster.Web.Controls
{
    public enum PrincipalPickerFilter
    {
        User = 1,
        Group = 2,
        Any = 3
    }
}
