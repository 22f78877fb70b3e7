using System;
using System.Reflection;
using Privobex.BuildMaster.Extensibility;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Serializable subset of extension information.
    /// </summary>
    [Serializable]
    public sealed class ExtensionAssemblyInfo
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ExtensionAssemblyInfo"/> class.
        /// </summary>
        /// <param name="assembly">Assembly from which to gather information.</param>
        public ExtensionAssemblyInfo(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            this.Version = assembly.GetName().Version;

            var titleAttr = assembly.GetCustomAttribute<AssemblyTitleAttribute>();
            this.Name = titleAttr != null ? titleAttr.Title : assembly.GetName().Name;

            var descAttr = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>();
            if (descAttr != null)
                this.Description = descAttr.Description;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ExtensionAssemblyInfo"/> class.
        /// </summary>
        /// <param name="version">Version.</param>
        /// <param name="name">Extension name.</param>
        /// <param name="description">Extension description.</param>
        public ExtensionAssemblyInfo(Version version, string name, string description)
        {
            this.Version = version;
            this.Name = name;
            this.Description = description;
        }

        /// <summary>
        /// Gets the extension version.
        /// </summary>
        public Version Version { get; private set; }
        /// <summary>
        /// Gets the extension name.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the extension description.
        /// </summary>
        public string Description { get; private set; }
    }
}
