/*
 * Wraps one PropertyInfo and exposes its editor-related metadata, each property reading attributes
 * afresh on every access rather than caching them.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility;
using Privobex.Extensibility.Configurations;
using Privobex.Documentation;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.Plans
{
    internal struct ArgumentInfo
    {
        private PropertyInfo property;
        public PropertyInfo Property => this.property;
        /// <summary>
        /// A property without BrowsableAttribute counts as browsable.
        /// </summary>
        public bool Browsable => this.property?.GetCustomAttribute<BrowsableAttribute>()?.Browsable ?? true;
        public string Name => this.property?.Name;
        public string DisplayName => this.property?.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.property?.Name;
        public string Alias => this.property?.GetCustomAttribute<ScriptAliasAttribute>()?.Alias;
        public bool IsOutput => this.property?.GetCustomAttribute<OutputAttribute>() != null;
        public bool IsRequired => this.property?.GetCustomAttribute<RequiredAttribute>() != null;
        public bool IsKey => this.property?.GetCustomAttribute<ConfigurationKeyAttribute>() != null;
        public string Category => this.property?.GetCustomAttribute<CategoryAttribute>()?.Category;
        /// <summary>
        /// True only when this property's name equals the name given by DefaultPropertyAttribute on
        /// the declaring type; a null property or a missing attribute gives false.
        /// </summary>
        public bool IsDefault => this.property != null && this.property.Name == this.property.DeclaringType.GetCustomAttribute<DefaultPropertyAttribute>()?.Name;
        /// <summary>
        /// PlaceholderTextAttribute text wins, otherwise the DefaultValueAttribute value; the
        /// result is an arbitrary object, so callers turn it into text with ToString.
        /// </summary>
        public object PlaceholderText => (this.property?.GetCustomAttribute<PlaceholderTextAttribute>()?.Text) ?? this.property?.GetCustomAttribute<DefaultValueAttribute>()?.Value;
        public Type EditorType => this.property?.GetCustomAttribute<CustomEditorAttribute>()?.EditorType;


        /// <summary>
        /// A null prop is accepted: every member then yields null or false, except Browsable, which
        /// yields true.
        /// </summary>
        public static ArgumentInfo Get(PropertyInfo prop)
        {
            return new ArgumentInfo
            {
                property = prop
            };
        }


    }

}
