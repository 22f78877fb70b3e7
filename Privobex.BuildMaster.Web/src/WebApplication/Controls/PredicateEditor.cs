using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Edits a predicate tree as its persisted-object XML, shown under the tree's description; an empty
    /// box is no predicate.
    /// </summary>
    internal sealed class PredicateEditor : TextBox
    {
        public PredicateEditor()
        {
            this.TextMode = TextBoxMode.MultiLine;
            this.Rows = 5;
            this.Width = Unit.Percentage(95);
        }

        public PredicateBase RootPredicate
        {
            get => string.IsNullOrWhiteSpace(this.Text) ? null : (PredicateBase)Persistence.DeserializeFromPersistedObjectXml(this.Text);
            set => this.Text = value == null ? string.Empty : Persistence.SerializeToPersistedObjectXml(value);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var predicate = this.RootPredicate;
            writer.Write("<p>");
            writer.Write(HttpUtility.HtmlEncode(predicate == null ? "No predicates: the group always runs." : predicate is GroupPredicateBase group ? group.ToString(true) : predicate.ToString()));
            writer.Write("</p>");
            base.Render(writer);
        }
    }
}
