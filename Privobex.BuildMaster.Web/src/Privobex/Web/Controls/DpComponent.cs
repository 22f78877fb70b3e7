using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Base class for defining a discrete DP component.
    /// </summary>
    /// <remarks>
    /// <para>The element that is output in HTML will have the name provided, prefixed
    /// with 'dp-'.  These should generally already be a valid custom element name.</para>
    /// <para>For example, <c>new DpComponent("foo-bar")</c> would output an 
    /// element <c>&lt;dp-foo-bar /&gt;</c></para>>
    /// <para>Any <see cref="DpComponentParam{T}"/> objects present on the instance, will be serialized as 
    /// attributes on the output element.  This is done automatically, and requires no further work.</para>
    /// <para>Further, when the Child Elements are layed out, they are rendered in the order that they 
    /// are declared in the class.</para>
    /// </remarks>
    public abstract class DpComponent : Privobex.Web.Controls.SimpleHtml.Element
    {
        /// <summary>
        /// Override to declare the required client resources for this component.  
        /// </summary>
        /// <param name="host">Use the <see cref="IClientResourceHost.IncludeClientResource(IClientResource)"/>
        /// method to add client resources.</param>
        protected abstract override void AddRequiredClientResources (IClientResourceHost host);
        
        /// <summary>
        /// Override to provide the public fields on this component instance that should be used in rendering.
        /// </summary>
        /// <returns>The parameters to render; they should be properly quoted.</returns>
        /// <remarks>
        /// <para>For example, returning a key/value pair of {"Foo", "\"Bar\""} would
        /// output an attribute called <c>Foo</c> on the element,
        /// with the text <c>"Bar"</c>.</para>
        /// </remarks>
        protected abstract Dictionary<string,string> GetParameters();

        public DpComponent(string componentName) : base(componentName) { }
        public DpComponent(string componentName, params object[] content) : base(componentName, content) { }
        public DpComponent(string componentName, object content) : base(componentName, content) {}

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Every parameter is written into one "params" attribute as "key: value" pairs joined
            // by ", ". Values go in unescaped, so callers must quote them.
            writer.AddAttribute("params", string.Join(", ", GetParameters().Select(kvp => string.Format("{0}: {1}", kvp.Key, kvp.Value))));
            base.AddAttributesToRender(writer);
        }
    }

    /// <summary>
    /// Marks a class property for use as a Dp Component parameter.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public struct DpComponentParam<T>
    {
        T literalValue;
        string bindingExpression;

        /// <summary>
        /// Convert this resource to a string.
        /// </summary>
        /// <param name="value">DpParameter to convert to a string.</param>
        public static implicit operator string(DpComponentParam<T> value) => value.bindingExpression;
        /// <summary>
        /// Converts a binding expression to a DpComponentParam{T}
        /// </summary>
        /// <param name="value">Binding expression to convert to a DpComponentParam{T}.</param>
        public static implicit operator DpComponentParam<T>(string value) => new DpComponentParam<T>() { bindingExpression = value };

        /// <summary>
        /// Converts a <see cref="DpComponentParam{T}"/> to the literal type <typeparamref name="T"/>.
        /// </summary>
        /// <param name="value"></param>
        public static implicit operator T(DpComponentParam<T> value) => (object)(string)value == null ? default(T) : value.literalValue;
        /// <summary>
        /// Converts a <typeparamref name="T"/> to a <see cref="DpComponentParam{T}"/>
        /// </summary>
        /// <param name="value"></param>
        public static implicit operator DpComponentParam<T>(T value) => new DpComponentParam<T>() { literalValue = value };
    }


}
