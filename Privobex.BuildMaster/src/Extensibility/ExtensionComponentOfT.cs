using System;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// A component of the older extensibility model, with the properties attribute that names and
    /// describes it (as <see cref="ExtensionsManager.GetComponentsByProperties{TProperties}"/> finds them).
    /// </summary>
    public sealed class ExtensionComponent<TProperties> where TProperties : ExtensionPropertiesAttribute
    {
        public ExtensionComponent(Type componentType, TProperties properties)
        {
            this.ComponentType = componentType;
            this.Properties = properties;
        }

        public Type ComponentType { get; }
        public TProperties Properties { get; }
        public string Name => this.Properties.Name;
        public string Description => this.Properties.Description;
    }
}
