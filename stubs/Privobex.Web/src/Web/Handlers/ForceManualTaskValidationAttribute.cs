// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Handlers
{
    /// <summary>
    /// On a method reached by URL: the method checks the user's privileges itself (for the execution or scope its
    /// arguments name), so the privileges required of the class that declares it are not demanded of the request.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ForceManualTaskValidationAttribute : Attribute
    {
    }
}
