// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.Web.Controls
{
    /// <summary>A check box with its label (System.Web's), that also writes and posts as a simple control.</summary>
    public class SimpleCheckBox : CheckBox, ISimplePostControl
    {
        private string key;
        private bool? posted;

        bool ISimplePostControl.IsParticipatingInPost => this.Visible && this.Enabled;

        string ISimplePostControl.Key
        {
            get => this.key ?? this.UniqueID;
            set => this.key = value;
        }

        void ISimplePostControl.SetValue(string value) => this.posted = !string.IsNullOrEmpty(value);

        void ISimplePostControl.ProcessValidPost()
        {
            bool value = this.posted ?? false;
            if (value != this.Checked)
            {
                this.Checked = value;
                this.OnCheckedChanged(EventArgs.Empty);
            }
        }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;
            writer.CloseStartTag();
            using (var html = new HtmlTextWriter(writer))
                this.RenderControl(html);
        }
    }
}
