// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Names the class whose static members are an assembly's client resources (scripts and styles a page includes),
    /// so the resources of an assembly can be found from the assembly alone.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CR2AssemblyAttribute : Attribute
    {
        public CR2AssemblyAttribute(Type resourcesType)
        {
            this.ResourcesType = resourcesType ?? throw new ArgumentNullException(nameof(resourcesType));
        }

        public Type ResourcesType { get; }
    }
}
