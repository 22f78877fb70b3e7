/*
 * Builds an in-memory description of one extension assembly: Load reads the assembly's title,
 * description and icon attributes, wraps each qualifying exported type in a typed
 * ExtensionComponent, then drops components whose MasksTypeAttribute checks do not all pass for
 * the running version. FailedLoad produces a shell with only naming and the load result, and
 * leaves the component array null. AllComponents exposes whatever remains, minus deprecated
 * components, and RemoveComponents rebuilds the array when entries must be dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Providers.Database;
using Privobex.BuildMaster.Extensibility.Providers.IssueTracking;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Notifiers;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Extensibility.Scripting;
using Privobex.BuildMaster.Extensibility.VariableFunctions;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Extensibility.Predicates;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Represents a BuildMaster extension for BuildMaster.
    /// </summary>
    public sealed class BuildMasterExtension
    {
        /// <summary>
        /// Null until Load assigns it; an extension from FailedLoad keeps it null for its whole
        /// life.
        /// </summary>
        private ExtensionComponent[] components;

        /// <summary>
        /// Private so instances come only from Load or FailedLoad.
        /// </summary>
        private BuildMasterExtension()
        {
        }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public Assembly Assembly { get; private set; }

        public string Path { get; private set; }

        public string IconUrl { get; private set; }

        public ExtensionLoadResult LoadResult { get; private set; }

        public IEnumerable<ExtensionComponent> AllComponents
        {
            get
            {
                // Covers extensions created by FailedLoad, whose component array is never set.
                if (this.components == null)
                    return new ExtensionComponent[0];

                // Deprecation is checked again on each enumeration, since IsDeprecated compares
                // against the running assembly version rather than a stored flag.
                return this.components.Where(c => !c.IsDeprecated);
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Requires the component array to be set, as Load does; the list constructor throws on a
        /// null array. List.Remove drops only the first matching entry and ignores components not
        /// present, and the array is replaced rather than edited in place.
        /// </summary>
        internal void RemoveComponents(IEnumerable<ExtensionComponent> components)
        {
            var newList = new List<ExtensionComponent>(this.components);
            foreach (var component in components)
            {
                newList.Remove(component);
            }
            this.components = newList.ToArray();
        }

        internal static BuildMasterExtension Load(Assembly assembly, ExtensionLoadResult loadResult, bool builtIn)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            // Each attribute may be absent; the initializer below falls back to the assembly's
            // simple name or full name.
            var titleAttr = Util.Reflection.GetCustomAttribute<AssemblyTitleAttribute>(assembly);
            var descriptionAttr = Util.Reflection.GetCustomAttribute<AssemblyDescriptionAttribute>(assembly);
            var iconAttr = Util.Reflection.GetCustomAttribute<ExtensionIconAttribute>(assembly);

            // Built-in extensions get a fixed description whatever their description attribute
            // says; others use that attribute, or else the assembly's full display name.
            var extension = new BuildMasterExtension
            {
                Name = titleAttr != null ? titleAttr.Title : assembly.GetName().Name,
                Description = builtIn ? "Contains core BuildMaster actions and other extensible components." : (descriptionAttr != null ? descriptionAttr.Description : assembly.FullName),
                Path = loadResult.ExtensionPath,
                IconUrl = iconAttr != null ? iconAttr.Url : null,
                Assembly = assembly,
                LoadResult = loadResult
            };

            // A type qualifies only if it is concrete, assignable to IExtensible and carries
            // ExtensionPropertiesAttribute; LoadType reads that attribute again. The extension
            // object is passed in so every component points back to it.
            extension.components = assembly.GetExportedTypes()
                .Where(t => typeof(IExtensible).IsAssignableFrom(t) && !t.IsAbstract && Util.Reflection.GetCustomAttribute<ExtensionPropertiesAttribute>(t) != null)
                .Select(t => BuildMasterExtension.LoadType(t, extension))
                .ToArray();

            // Returns true, meaning the component is removed, when the type has at least one
            // MasksTypeAttribute and any of them reports not masked for the version of this
            // extensibility assembly. Types without the attribute always stay.
            Func<ExtensionComponent, bool> masked = c =>
                {
                    var maskedTypeAttrs = Util.Reflection.GetCustomAttributes<MasksTypeAttribute>(c.ComponentType);
                    if (maskedTypeAttrs == null || !maskedTypeAttrs.Any())
                        return false; // not masked

                    return !maskedTypeAttrs.All(attr => attr.IsMasked(typeof(BuildMasterExtension).Assembly.GetName().Version));
                };
            // Materialized with ToArray before RemoveComponents replaces the array being filtered.
            var componentsToRemove = extension.components.Where(masked).ToArray();
            if (componentsToRemove.Length > 0)
                extension.RemoveComponents(componentsToRemove);

            return extension;
        }

        /// <summary>
        /// Name falls back to the assembly path because no assembly metadata is available; Assembly
        /// and IconUrl stay null.
        /// </summary>
        internal static BuildMasterExtension FailedLoad(ExtensionLoadResult loadResult, bool builtIn)
        {
            return new BuildMasterExtension
            {
                Name = loadResult.AssemblyPath,
                Description = builtIn ? "Contains core BuildMaster actions and other extensible components." : string.Empty,
                Path = loadResult.ExtensionPath,
                LoadResult = loadResult
            };
        }

        private static ExtensionComponent LoadType(Type type, BuildMasterExtension extension)
        {
            var props = Util.Reflection.GetCustomAttribute<ExtensionPropertiesAttribute>(type);
            // The generic argument is the runtime type of the properties attribute, so an
            // ActionPropertiesAttribute yields ExtensionComponent<ActionPropertiesAttribute>.
            // NonPublic binding is needed because that constructor is internal.
            return (ExtensionComponent)Activator.CreateInstance(typeof(ExtensionComponent<>).MakeGenericType(props.GetType()), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { type, props, extension }, null);
        }
    }
}
