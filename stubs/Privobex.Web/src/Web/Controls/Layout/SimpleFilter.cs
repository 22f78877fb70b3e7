// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;
using System.Web;
using System.Web.UI;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>
    /// Filter fields over a list: each named control shows the value the query string gives under its name (a list with
    /// no value there, its option of the empty value, which the page reads as its default) and, when changed, reloads
    /// the page with its new value there.
    /// </summary>
    public class SimpleFilter : Div, IEnumerable
    {
        private readonly List<KeyValuePair<string, Control>> fields = new List<KeyValuePair<string, Control>>();

        public SimpleFilter(Control target)
        {
            this.Target = target;
            this.Classes.Add("simple-filter");
        }

        public Control Target { get; }

        public void Add(string name, Control control)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            this.fields.Add(new KeyValuePair<string, Control>(name, control));
        }

        protected override void Initialize()
        {
            base.Initialize();
            foreach (var field in this.fields)
            {
                var current = HttpContext.Current?.Request.QueryString[field.Key];
                if (field.Value is Select select && (current != null || select.Items.Any(o => o.Value == string.Empty)))
                    select.SelectedValue = current ?? string.Empty;
                else if (current != null && field.Value is SimpleInput input)
                    input.Value = current;
                var span = new Span(field.Value) { Class = "filter-field" };
                span.Attributes["data-filter-name"] = field.Key;
                this.Controls.Add(span);
            }
            this.Controls.Add(new RenderJQueryDocReadyDelegator(w => w.Write(
                "$('.simple-filter [data-filter-name]').find('select,input').change(function(){" +
                "var n=$(this).closest('[data-filter-name]').attr('data-filter-name'),u=new URL(window.location.href);" +
                "u.searchParams.set(n,$(this).val());window.location.href=u.toString();});")));
        }

        IEnumerator IEnumerable.GetEnumerator() => this.fields.GetEnumerator();
    }
}
