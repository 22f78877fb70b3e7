// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    /// <summary>Helpers on System.Web controls.</summary>
    public static class CExtensions
    {
        /// <summary>
        /// Adds a script or style to the page the control is in: to the page's resource host when it has one, else
        /// to a per-request list that the page writes out.
        /// </summary>
        public static void IncludeClientResourceInPage(this Control control, ClientResource resource)
        {
            if (resource == null)
                throw new ArgumentNullException(nameof(resource));
            if (control?.Page is IClientResourceHost host)
            {
                host.IncludeClientResource(resource);
                return;
            }
            ClientResourceManager.Current?.IncludeClientResource(resource);
        }

        /// <summary>Adds literal HTML to a control collection.</summary>
        public static void AddLiteral(this ControlCollection controls, string html) => controls.Add(new LiteralControl(html));

        /// <summary>Adds literal HTML to a control.</summary>
        public static void AddLiteral(this Control control, string html) => control.Controls.Add(new LiteralControl(html));

        /// <summary>Adds text (HTML-encoded) to a control collection.</summary>
        public static void Add(this ControlCollection controls, string text) => controls.Add(new LiteralControl(HttpUtility.HtmlEncode(text)));

        /// <summary>Adds several controls at once, in order.</summary>
        public static void Add(this ControlCollection controls, params Control[] items) => controls.Add((IEnumerable<Control>)items);

        /// <summary>Adds options to a select's children (its <see cref="SimpleHtml.Select.Items"/>).</summary>
        public static void Add(this ControlCollection controls, params SimpleHtml.Option[] options)
        {
            if (!(controls is SimpleHtml.Select.OptionHost host))
                throw new ArgumentException("Options can only be added to a select.", nameof(controls));
            host.Select.Items.AddRange(options.Where(o => o != null));
        }

        /// <summary>Adds controls to a control collection.</summary>
        public static void Add(this ControlCollection controls, IEnumerable<Control> items)
        {
            foreach (var item in items ?? Enumerable.Empty<Control>())
                controls.Add(item);
        }

        /// <summary>Adds controls to a control collection, in order.</summary>
        public static void AddRange(this ControlCollection controls, IEnumerable<Control> items) => controls.Add(items);

        /// <summary>Adds mixed content to the control (as <see cref="Add(ControlCollection, object[])"/> does) and returns the control, for use inside an initializer list.</summary>
        public static T AddNodes<T>(this T control, params object[] content) where T : Control
        {
            control.Controls.Add(content);
            return control;
        }

        /// <summary>Adds mixed content in order: controls as they are, simple controls hosted, sequences flattened, anything else as encoded text.</summary>
        public static void Add(this ControlCollection controls, params object[] items)
        {
            foreach (var item in items ?? [])
            {
                switch (item)
                {
                    case null:
                        break;
                    case Control c:
                        controls.Add(c);
                        break;
                    case ISimpleControl sc:
                        controls.Add(new SimpleControlHost(sc));
                        break;
                    case System.Collections.IEnumerable e when !(item is string):
                        foreach (var i in e)
                            controls.Add([i]);
                        break;
                    default:
                        controls.Add(new LiteralControl(HttpUtility.HtmlEncode(Convert.ToString(item, System.Globalization.CultureInfo.CurrentCulture))));
                        break;
                }
            }
        }

        /// <summary>Adds mixed content to a control's children, in order, as the collection form does.</summary>
        public static void Add(this Control control, params object[] items) => control.Controls.Add(items);

        /// <summary>Adds an element of the tag holding the text (HTML-encoded).</summary>
        public static void AddHtml(this ControlCollection controls, string tagName, string text) => controls.Add(new SimpleHtml.Element(tagName, text));

        /// <summary>Adds an element of the tag holding the text, HTML-encoded (the older name of <see cref="AddHtml"/>).</summary>
        public static void AddHtmlEncoded(this ControlCollection controls, string tagName, string text) => controls.AddHtml(tagName, text);

        /// <summary>Adds literal HTML made from a format string and its arguments.</summary>
        public static void AddLiteral(this ControlCollection controls, string format, params object[] args) => controls.Add(new LiteralControl(string.Format(format, args)));

        /// <summary>The controls of the type among the collection's controls and their descendants, in document order.</summary>
        public static IEnumerable<T> Find<T>(this ControlCollection controls) where T : Control
        {
            foreach (Control control in controls)
            {
                if (control is T match)
                    yield return match;
                foreach (var descendant in control.Controls.Find<T>())
                    yield return descendant;
            }
        }

        /// <summary>Adds options to a select's children.</summary>
        public static void AddRange(this ControlCollection controls, IEnumerable<SimpleHtml.Option> options) => controls.Add((options ?? Enumerable.Empty<SimpleHtml.Option>()).ToArray());
    }
}
