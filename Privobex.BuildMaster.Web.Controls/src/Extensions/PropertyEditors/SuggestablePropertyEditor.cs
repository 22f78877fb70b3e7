/*
 * Edits a string setting of a component through a text box that offers autocomplete suggestions.
 * The constructor reads the property's attributes to make it required, set its placeholder and
 * seed its default value. BindToControl copies the current property value into the box, and
 * WriteToInstance copies it back. ProcessAllValues stores the component configuration on the box,
 * and the autocomplete callback later hands that configuration to the suggestion provider, so
 * until it runs the provider receives null.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility;
using Privobex.Documentation;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.Extensions.PropertyEditors
{
    internal sealed class SuggestablePropertyEditor : PropertyEditor
    {
        private SuggestableTextBox EditorControl => (SuggestableTextBox)base.EditorControl;

        public SuggestablePropertyEditor(PropertyInfo property)
            : base(property, new SuggestableTextBox(property))
        {
        }

        protected internal override void BindToControl(object instance)
        {
            this.EditorControl.Value = this.Property.GetValue(instance)?.ToString();
        }

        protected internal override void WriteToInstance(object instance)
        {
            // An empty or null box leaves the property as it was rather than writing an empty
            // string.
            if (!string.IsNullOrEmpty(this.EditorControl.Value))
            {
                this.Property.SetValue(instance, this.EditorControl.Value);
            }
        }

        protected internal override void ProcessAllValues(IComponentConfiguration config)
        {
            this.EditorControl.config = config;
        }

        protected internal override string GetRawValue()
        {
            return AH.NullIf(EditorControl.Value, "");
        }

        private sealed class SuggestableTextBox : SimpleInput, IMandatoryClientIdPolicyContainer
        {
            public IComponentConfiguration config;

            bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

            public SuggestableTextBox(PropertyInfo property)
            {
                // The property must carry SuggestibleValueAttribute; the provider type it names is
                // created anew on every autocomplete request.
                var suggestionProvider = property.GetCustomAttribute<SuggestibleValueAttribute>().SuggestionProvider;
                this.Required = property.GetCustomAttribute<RequiredAttribute>() != null;
                this.DefaultText = property.GetCustomAttribute<PlaceholderTextAttribute>()?.Text;
                // This default only seeds the box, and BindToControl replaces it with the
                // instance's value.
                this.Value = property.GetCustomAttribute<System.ComponentModel.DefaultValueAttribute>()?.Value?.ToString();

                this.GetAutoCompleteValues = async term =>
                {
                    // Activator needs the provider type to have a public parameterless
                    // constructor.
                    var provider = (ISuggestionProvider)Activator.CreateInstance(suggestionProvider);
                    var suggestions = (await provider.GetSuggestionsAsync(config).ConfigureAwait(false)).ToList();
                    // With no term, every suggestion is returned; otherwise the match is a
                    // case-insensitive prefix, so "de" keeps "Deploy" but not "Code".
                    if (string.IsNullOrEmpty(term))
                        return suggestions;
                    else
                        return suggestions.Where(s => s.StartsWith(term, StringComparison.OrdinalIgnoreCase));
                };
            }
        }
    }
}
