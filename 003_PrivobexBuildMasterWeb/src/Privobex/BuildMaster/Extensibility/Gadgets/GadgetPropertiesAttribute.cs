using System;

namespace Privobex.BuildMaster.Extensibility.Gadgets
{
    /// <summary>The name, description and dashboards of a gadget, as the gadget pickers list it.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class GadgetPropertiesAttribute : Attribute
    {
        public GadgetPropertiesAttribute(string name, string description, GadgetScope scope)
        {
            this.Name = name;
            this.Description = description;
            this.Scope = scope;
        }

        public string Name { get; }
        public string Description { get; }
        public GadgetScope Scope { get; }
    }
}
