using System;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// The icon an extension assembly shows beside its components (providers, actions) in the pickers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class ExtensionIconAttribute : Attribute
    {
        public ExtensionIconAttribute(string url)
        {
            this.Url = url;
        }

        public string Url { get; }
    }
}
