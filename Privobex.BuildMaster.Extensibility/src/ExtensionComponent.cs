/*
 * Describes one extensible type found in an extension: it keeps the type, its properties attribute
 * and the owning extension, and derives display and lookup values from them. The non-generic base
 * holds all logic; the generic subclass only retypes Properties to the concrete attribute.
 * Deprecation data is read once in the constructor, while tags are computed lazily on first access
 * through the overridable GetTags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Extensibility.Notifiers;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Extensibility.Providers.Database;
using Privobex.BuildMaster.Extensibility.Providers.IssueTracking;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Extensibility.Scripting;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Extensibility.VariableFunctions;
using Privobex.BuildMaster.Extensibility.Variables;

namespace Privobex.BuildMaster.Extensibility
{
    public abstract class ExtensionComponent
    {
        /// <summary>
        /// Order matters: ComponentBaseType returns the first entry the component type derives
        /// from.
        /// </summary>
        private static readonly Type[] ExtensibleTypes = new Type[] 
        {
            typeof(DatabaseProviderBase),
            typeof(IssueTrackingProviderBase),
            typeof(SourceControlProviderBase),
            typeof(ActionBase),
            typeof(PredicateBase),
            typeof(RecipeBase),
            typeof(GadgetBase),
            typeof(ExtensionConfigurerBase),
            typeof(AgentBase),
            typeof(NotifierBase),
            typeof(PromotionRequirementBase),
            typeof(VariableBase),
            typeof(UserDirectoryBase),
            typeof(ScriptTypeBase),
            typeof(VariableFunctionBase),
            typeof(EventListenerBase),
            typeof(BuildImporterBase)
        };

        /// <summary>
        /// PublicationOnly mode: concurrent first reads may each run GetTags, but all see the
        /// single stored result, and an exception is not cached, so a later read tries again.
        /// </summary>
        private Lazy<ReadOnlyCollection<string>> tags;

        internal ExtensionComponent()
        {
            this.tags = new Lazy<ReadOnlyCollection<string>>(this.GetTags, LazyThreadSafetyMode.PublicationOnly);
        }
        /// <summary>
        /// extension must be non-null with a loaded Assembly, since its name is read here. Without
        /// DeprecatedInBuildMasterVersionAttribute, DeprecatedInVersion stays null and ErrorIfUsed
        /// stays false.
        /// </summary>
        internal ExtensionComponent(Type type, ExtensionPropertiesAttribute properties, BuildMasterExtension extension)
            : this()
        {
            this.ComponentType = type;
            this.Properties = properties;
            this.Extension = extension;
            this.ExtensionName = extension.Name;
            this.ExtensionAssemblyName = extension.Assembly.GetName().Name;

            var component = Util.Reflection.GetCustomAttribute<DeprecatedInBuildMasterVersionAttribute>(type);
            if (component != null)
            {
                this.DeprecatedInVersion = component.DeprecatedVersion;
                this.ErrorIfUsed = component.ErrorIfUsed;
            }
        }

        public string Name
        {
            get { return this.Properties.Name; }
        }

        public string Description
        {
            get { return this.Properties.Description; }
        }

        public Type ComponentType { get; protected set; }

        public virtual Type ComponentBaseType
        {
            // IsSubclassOf excludes the base itself and interfaces; the result is null when the
            // type derives from none of the listed bases.
            get { return ExtensibleTypes.FirstOrDefault(this.ComponentType.IsSubclassOf); }
        }

        public virtual string ComponentTypeName
        {
            get { return this.ComponentType.FullName; }
        }

        public virtual string ComponentTypeNameAndAssembly
        {
            // For example, type A.B.MyAction in assembly MyExt gives "A.B.MyAction,MyExt".
            get { return this.ComponentType.FullName + "," + this.ExtensionAssemblyName; }
        }

        public ExtensionPropertiesAttribute Properties { get; protected set; }

        public bool IsDeprecated
        {
            // Compares against the running extensibility assembly version: deprecated in 5.0 and
            // running 5.2 gives true, running 4.9 gives false; a null version never counts as
            // deprecated.
            get { var version = this.DeprecatedInVersion; return version != null && typeof(ExtensionComponent).Assembly.GetName().Version >= version; }
        }
        public Version DeprecatedInVersion { get; }
        public bool ErrorIfUsed { get; }
        public virtual bool IsInstalled
        {
            get { return true; }
        }

        public BuildMasterExtension Extension { get; protected set; }
        public string ExtensionName { get; protected set; }
        public string ExtensionAssemblyName { get; protected set; }
        public string ExtensionLogoRelativeUrl
        {
            // Escaping keeps spaces and symbols in the name valid in the query, e.g. "My Ext"
            // becomes "My%20Ext".
            get { return "/extension-logo?extensionName=" + Uri.EscapeDataString(ExtensionName); }
        }

        public ReadOnlyCollection<string> Tags => this.tags.Value;

        public virtual IEnumerable<Type> ImplementedInterfaces
        {
            get
            {
                // ComponentType is set by the typed constructor; the parameterless one leaves it
                // null, hence the empty fallback.
                return this.ComponentType == null ? Enumerable.Empty<Type>() : this.ComponentType.GetInterfaces();
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Subclasses may override this; whatever it returns is cached by the Lazy field.
        /// </summary>
        protected virtual ReadOnlyCollection<string> GetTags()
        {
            var tags = this.ComponentType.GetCustomAttributes<TagAttribute>().Select(a => a.Tag);

            var actionProperties = this.Properties as ActionPropertiesAttribute;
            if (actionProperties != null && !string.IsNullOrEmpty(actionProperties.Category))
            {
                // An action category joins the tags in lower-case hyphenated form: "Source
                // Control" becomes "source-control".
                tags = tags.Concat(new[] { actionProperties.Category.ToLowerInvariant().Replace(" ", "-") });
            }

            // Tags differing only by case collapse to the first one seen; interning shares the
            // strings across components with the same tags.
            return Array.AsReadOnly(tags.Distinct(StringComparer.OrdinalIgnoreCase).Select(string.Intern).ToArray());
        }
    }


    public sealed class ExtensionComponent<TProperties> : ExtensionComponent where TProperties : ExtensionPropertiesAttribute
    {
        internal ExtensionComponent(Type type, TProperties properties, BuildMasterExtension extension)
            : base(type, properties, extension)
        {
        }

        /// <summary>
        /// Hides the base property with the concrete attribute type; the cast holds because the
        /// constructor accepts only TProperties.
        /// </summary>
        public new TProperties Properties
        {
            get { return (TProperties)base.Properties; }
        }
    }
}
