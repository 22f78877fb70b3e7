using System;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Base of the attributes that give an extension component its display name and description
    /// (actions, providers, recipes, gadgets, ...); the name is also the component's display name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public abstract class ExtensionPropertiesAttribute : System.ComponentModel.DisplayNameAttribute
    {
        protected ExtensionPropertiesAttribute(string name, string description)
            : base(name)
        {
            this.Name = name;
            this.Description = description;
        }

        public string Name { get; }
        public string Description { get; }
    }
}
