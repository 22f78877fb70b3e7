using System;

namespace Privobex.BuildMaster.Extensibility.Gadgets
{
    /// <summary>The name, description and dashboards of a gadget, as the gadget pickers list it.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class GadgetPropertiesAttribute : ExtensionPropertiesAttribute
    {
        public GadgetPropertiesAttribute(string name, string description, GadgetScope scope)
            : base(name, description)
        {
            this.Scope = scope;
        }

        public GadgetScope Scope { get; }
        /// <summary>An image resource of the gadget's assembly that the pickers show beside it (none when null).</summary>
        public string IconResource { get; set; }
    }
}
