/*
 * Static factories that each pair one fixed binding name with a caller-supplied value in a
 * DpBindAttribute. When that attribute is applied to an element, it appends "name: value" to the
 * element's data-bind attribute, after any bindings already there and a comma. So applying
 * text("Name") and then visible("IsShown") gives "text: Name, visible: IsShown". A null or
 * whitespace value writes the bare name alone.
 */
namespace Privobex.Web.DP
{
    /// <summary>
    /// Helper methods for creating binding expressions.
    /// </summary>
    public static class DpBind
    {
        #region Visibility bindings
        /// <summary>
        /// The value is written through ToString, so passing a C# bool gives "visible: True" rather
        /// than a lowercase JavaScript literal. Pass the expression as a string, such as "true" or
        /// "IsShown", to control the exact text.
        /// </summary>
        public static DpBindAttribute visible(object value)
        {
            return new DpBindAttribute("visible", value);
        }
        #endregion
        #region Text bindings
        public static DpBindAttribute text(object value)
        {
            return new DpBindAttribute("text", value);
        }
        public static DpBindAttribute html(object value)
        {
            return new DpBindAttribute("html", value);
        }
        #endregion
        #region Binds
        public static DpBindAttribute css(object value)
        {
            return new DpBindAttribute("css", value);
        }
        public static DpBindAttribute style(object value)
        {
            return new DpBindAttribute("style", value);
        }
        public static DpBindAttribute attr(object value)
        {
            return new DpBindAttribute("attr", value);
        }
        #endregion
        #region Control-flow bindings
        /// <summary>
        /// The @ lets a C# keyword serve as the method name; the binding name written is "foreach",
        /// without the @.
        /// </summary>
        public static DpBindAttribute @foreach(object value)
        {
            return new DpBindAttribute("foreach", value);
        }

        public static DpBindAttribute @if(object value)
        {
            return new DpBindAttribute("if", value);
        }

        public static DpBindAttribute ifnot(object value)
        {
            return new DpBindAttribute("ifnot", value);
        }

        public static DpBindAttribute @with(object value)
        {
            return new DpBindAttribute("with", value);
        }

        public static DpBindAttribute component(object value)
        {
            return new DpBindAttribute("component", value);
        }
        #endregion
        #region Events bindings
        public static DpBindAttribute click(object value)
        {
            return new DpBindAttribute("click", value);
        }
        public static DpBindAttribute @event(object value)
        {
            return new DpBindAttribute("event", value);
        }
        public static DpBindAttribute submit(object value)
        {
            return new DpBindAttribute("submit", value);
        }
        #endregion
        #region Form fields bindings
        public static DpBindAttribute enable(object value)
        {
            return new DpBindAttribute("enable", value);
        }
        public static DpBindAttribute disable(object value)
        {
            return new DpBindAttribute("disable", value);
        }
        /// <summary>
        /// The parameter shares the method's name; inside the body, value refers to the parameter,
        /// which is passed on unchanged.
        /// </summary>
        public static DpBindAttribute value(object value)
        {
            return new DpBindAttribute("value", value);
        }
        /// <summary>
        /// Binding names keep their exact case, so this writes "textInput" and selectedOptions
        /// writes "selectedOptions".
        /// </summary>
        public static DpBindAttribute textInput(object value)
        {
            return new DpBindAttribute("textInput", value);
        }
        public static DpBindAttribute hasFocus(object value)
        {
            return new DpBindAttribute("hasFocus", value);
        }

        public static DpBindAttribute @checked(object value)
        {
            return new DpBindAttribute("checked", value);
        }
        public static DpBindAttribute options(object value)
        {
            return new DpBindAttribute("options", value);
        }
        public static DpBindAttribute selectedOptions(object value)
        {
            return new DpBindAttribute("selectedOptions", value);
        }
        public static DpBindAttribute uniqueName(object value)
        {
            return new DpBindAttribute("uniqueName", value);
        }
        #endregion
        public static DpBindAttribute template(object value)
        {
            return new DpBindAttribute("template", value);
        }
        /// <summary>
        /// Unlike the other factories, this name is upper-case and is written exactly as "DP".
        /// </summary>
        public static DpBindAttribute DP(object value)
        {
            return new DpBindAttribute("DP", value);
        }
    }
}
