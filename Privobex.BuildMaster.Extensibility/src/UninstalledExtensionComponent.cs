/*
 * Describes a catalog component that is not installed locally, built by ExtensionsManager from the
 * remote XML. It holds only names and metadata, reports itself as not installed, and resolves its
 * interface names lazily against the types exported by IExtensible's assembly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Privobex.BuildMaster.Extensibility
{
    public sealed class UninstalledExtensionComponent : ExtensionComponent
    {
        private readonly string componentTypeName;
        private readonly Lazy<IEnumerable<Type>> implementedInterfaces;
        private readonly Type componentBaseType;
        private readonly string[] tags;

        internal UninstalledExtensionComponent(Type componentBaseType, string componentTypeName,
            string extensionName, string assemblyName, string name, string description, string[] tags, string[] implementedInterfaceNames)
        {
            // The concrete type is not loaded, so the base type stands in as ComponentType; this
            // is what lets GetComponentsByBaseClass match the component.
            this.ComponentType = componentBaseType;
            this.componentBaseType = componentBaseType;
            this.componentTypeName = componentTypeName;
            this.Properties = new UninstalledExtensionProperties(name, description);
            this.ExtensionName = extensionName;
            this.ExtensionAssemblyName = assemblyName;
            this.tags = tags;
            // With PublicationOnly, concurrent first reads may each run the join, but only one
            // result is kept, and an exception is not cached.
            this.implementedInterfaces = new Lazy<IEnumerable<Type>>(
                () =>
                {
                    if (implementedInterfaceNames == null || implementedInterfaceNames.Length == 0)
                        return Enumerable.Empty<Type>();

                    // A name is kept only if it equals an exported type's FullName exactly, with
                    // no surrounding spaces, and unmatched names are dropped.
                    return Array.AsReadOnly(
                        implementedInterfaceNames.Join(
                            typeof(IExtensible).Assembly.GetExportedTypes(),
                            n => n,
                            t => t.FullName,
                            (n, t) => t
                        ).ToArray()
                    );
                },
                System.Threading.LazyThreadSafetyMode.PublicationOnly
            );
        }

        public override IEnumerable<Type> ImplementedInterfaces
        {
            get { return this.implementedInterfaces.Value; } 
        }
        public override bool IsInstalled
        {
            get { return false; }
        }
        public override string ComponentTypeName
        {
            get { return this.componentTypeName; }
        }
        public override Type ComponentBaseType
        {
            get { return this.componentBaseType; }
        }
        public override string ComponentTypeNameAndAssembly
        {
            // Uses the "TypeName,AssemblyName" form, so "Ns.Type" with assembly "MyExt" gives
            // "Ns.Type,MyExt".
            get { return this.componentTypeName + "," + this.ExtensionAssemblyName; }
        }

        protected override ReadOnlyCollection<string> GetTags()
        {
            return Array.AsReadOnly(this.tags);
        }

        /// <summary>
        /// Carries the catalog name and description, so the component exposes the same Properties
        /// shape as an installed one.
        /// </summary>
        private sealed class UninstalledExtensionProperties : ExtensionPropertiesAttribute
        {
            public UninstalledExtensionProperties(string name, string description) : base(name, description) { }
        }
    }
}
