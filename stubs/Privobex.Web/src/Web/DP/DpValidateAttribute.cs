// The first commit held this file in 003; it is the maker's Privobex.Web library namespace, moved here so 001 and 003 share one copy.
using System;

namespace Privobex.Web.DP
{
    /// <summary>
    /// An object attribute validator, that indicates to the client how to validate the input (among other things).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class DpValidateAttribute : Attribute, IDpValidator
    {
        /// <summary>
        /// Indicates this property should use AJAX, and calls this type with the property name and the value. Does not
        /// support client side validation at all.
        /// </summary>
        public Type ServerValidatorType { get; set; }

        /// <summary>
        /// Is this value supposed to be provided? If not, say so.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Maximum length of the input value.
        /// </summary>
        public int MaximumLength { get; set; }

        /// <summary>
        /// Regular expression to evaluate value against.
        /// </summary>
        public string Pattern { get; set; }

        /// <summary>
        /// Default text to show the user if they haven't typed anything yet.
        /// </summary>
        public string DefaultText { get; set; }

        /// <summary>
        /// Writes the settings the client validates with into a validator's rules: only those set, each under its own
        /// name (ServerValidate when there is a server validator type).
        /// </summary>
        public void ApplyToJsonValidator(System.Collections.Generic.IDictionary<string, object> validator)
        {
            if (validator == null)
                throw new ArgumentNullException(nameof(validator));
            if (this.Required)
                validator["Required"] = true;
            if (this.MaximumLength > 0)
                validator["MaximumLength"] = this.MaximumLength;
            if (this.ServerValidatorType != null)
                validator["ServerValidate"] = true;
            if (!string.IsNullOrWhiteSpace(this.Pattern))
                validator["Pattern"] = this.Pattern;
            if (!string.IsNullOrWhiteSpace(this.DefaultText))
                validator["DefaultText"] = this.DefaultText;
        }
    }
}
