/*
 * Attaches suggestions to a property either through a provider type or through fixed strings; each
 * constructor sets one source and leaves the other null.
 */
using System;

namespace Privobex.BuildMaster.Web.Controls
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class SuggestibleValueAttribute : Attribute
    {
        public SuggestibleValueAttribute(Type suggestionProvider)
        {
            this.SuggestionProvider = suggestionProvider;
        }
        public SuggestibleValueAttribute(params string[] staticValues)
        {
            this.StaticValues = staticValues;
        }

        public string[] StaticValues { get; }

        public Type SuggestionProvider { get; }
    }
}
