using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Renders an HTML data-bind attribute using the Knockout DB framework.
    /// </summary>
    public class DpBindAttribute : ElementAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DpBindAttribute"/> class.
        /// </summary>
        /// <param name="name">Name of the attribute</param>
        /// <param name="value">Value of the attribute</param>
        public DpBindAttribute(string name, object value)
            : base(name, value)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DpBindAttribute"/> class.
        /// </summary>
        /// <param name="name">Name of the attribute</param>
        public DpBindAttribute(string name)
            : this(name, null)
        {
        }

        /// <summary>
        /// Sets the body on the attribute to a fixed value.
        /// </summary>
        /// <param name="attributeSource">Source object.</param>
        protected override void SetOnAccessor(System.Web.UI.IAttributeAccessor attributeSource)
        {
            // Existing bindings are kept, so applying several DpBind attributes to one element
            // accumulates them. For example, text then visible gives "text: a, visible: b".
            string current = attributeSource.GetAttribute("data-bind");
            // A null or blank value writes the binding name alone, with no colon.
            string val = Value == null ? null : Value.ToString();

            System.Text.StringBuilder bindValues = new System.Text.StringBuilder();

            if (!string.IsNullOrWhiteSpace(current))
            {
                // we have current bind values, append a comma and write them
                bindValues.Append(string.Format("{0}, ", current));
            }

            bindValues.Append(Name);
            if (!string.IsNullOrWhiteSpace(val))
            {
                bindValues.Append(string.Format(": {0}", val));
            }

            // The value is inserted as a raw expression, not escaped, so callers must pass valid
            // binding syntax.
            attributeSource.SetAttribute("data-bind", bindValues.ToString());
        }
    }
}
