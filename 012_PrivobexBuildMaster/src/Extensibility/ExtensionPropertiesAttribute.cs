using System;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Base of the attributes that give an extension component its display name and description
    /// (actions, providers, recipes, gadgets, ...).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public abstract class ExtensionPropertiesAttribute : Attribute
    {
        protected ExtensionPropertiesAttribute(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }

        public string Name { get; }
        public string Description { get; }
    }
}
