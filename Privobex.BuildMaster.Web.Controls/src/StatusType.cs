/*
 * Status kinds whose numeric values 0 to 5 are fixed explicitly.
 */
namespace Privobex.BuildMaster.Web.Controls
{
    public enum StatusType
    {
        Success = 0,
        NotApplicable = 1,
        Pending = 2,
        Loading = 3,
        Warning = 4,
        Failed = 5
    }
}
