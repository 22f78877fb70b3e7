// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;
using System.Web.UI;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// A &lt;div&gt; shown only while its conditions hold (a list has a value selected, a check box is checked).
    /// It is written hidden when a condition does not hold now, and names the control and value it follows in
    /// data-show-if-id and data-show-if-value, for the page's script to show and hide it as the user changes them.
    /// </summary>
    public class Hideable : Div, IEnumerable
    {
        private readonly List<Condition> conditions = new List<Condition>();

        public Hideable(params object[] content)
            : base(content)
        {
        }

        public void Add(Condition condition) => this.conditions.Add(condition ?? throw new ArgumentNullException(nameof(condition)));

        /// <summary>Shown while <paramref name="list"/> has <paramref name="value"/> selected.</summary>
        public static Condition ShowIf(Select list, string value) => new Condition(list, value, () => list.SelectedValue == value);

        /// <summary>Shown while <paramref name="checkBox"/> is checked.</summary>
        public static Condition ShowIfChecked(SimpleCheckBox checkBox) => new Condition(checkBox, "checked", () => checkBox.Checked);

        private void SetConditionAttributes()
        {
            var condition = this.conditions.FirstOrDefault();
            this.Attributes["data-show-if-id"] = condition == null ? null : condition.Control.ClientID ?? condition.Control.ID;
            this.Attributes["data-show-if-value"] = condition?.Value;
            this.Style = this.conditions.All(c => c.Holds()) ? null : "display:none";
        }

        protected override void Render(HtmlTextWriter writer)
        {
            this.SetConditionAttributes();
            base.Render(writer);
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.SetConditionAttributes();
            base.WriteHtml(writer);
        }

        IEnumerator IEnumerable.GetEnumerator() => this.conditions.GetEnumerator();

        /// <summary>What a <see cref="Hideable"/> follows.</summary>
        public sealed class Condition
        {
            internal Condition(Control control, string value, Func<bool> holds)
            {
                this.Control = control ?? throw new ArgumentNullException(nameof(control));
                this.Value = value;
                this.Holds = holds;
            }

            internal Control Control { get; }
            internal string Value { get; }
            internal Func<bool> Holds { get; }
        }
    }
}
