using System;
using System.Reflection;
using Privobex.BuildMaster.Extensibility;
using Privobex.ExecutionEngine;
using static Privobex.PrivobexLib.Util;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Plans.ArgumentEditors
{
    /// <summary>
    /// A dynamic plan operation editor that displays a control to allow the user to browse the filesystem, in an
    /// implementation-defined way, when applicable.
    /// </summary>
    public sealed class BrowsablePathEditor : OperationArgumentEditor
    {
        /// <summary>
        /// This stays null when the property has no BrowsablePathAttribute. In that case
        /// BuildEditorHtml throws on FullName.
        /// </summary>
        private Type pathBrowserType;
        /// <summary>
        /// Initializes a new instance of the <see cref="BrowsablePathEditor"/> class.
        /// </summary>
        /// <param name="property">The property to edit.</param>
        public BrowsablePathEditor(PropertyInfo property) : base(property)
        {
            this.pathBrowserType = this.Property.GetCustomAttribute<BrowsablePathAttribute>()?.PathBrowserType;
        }

        /// <summary>
        /// Builds the HTML used to set the value of the argument.
        /// </summary>
        /// <returns>
        /// Control used as form field in a dynamic script operation-style form.
        /// </returns>
        /// <remarks>
        /// Subclsses can override this instead of CreateForm to be only responsible for providing an
        /// implementation-specific editor without worrying about the label or help blocks.
        /// </remarks>
        protected override ISimpleControl BuildEditorHtml()
        {
            // The Knockout-style binding ties the input's value to the model property with the
            // same name. The browser type uses the same "FullName,AssemblyName" form as the
            // suggestion providers.
            return new Element("input")
            {
                Attributes =
                {
                    ["type"] = "text",
                    ["data-bind"] = JavaScript.ToJson(new
                        {
                            value = JavaScript.Literal(this.Property.Name),
                            pathBrowser = new
                            {
                                type = $"{this.pathBrowserType.FullName},{this.pathBrowserType.Assembly.GetName().Name}",
                                data = JavaScript.Literal("DpContext.FromModel($data).GetData()"),
                                ctxId = this.EditorContext?.ApplicationId
                            }
                        })
                }
            };
        }
    }
}
