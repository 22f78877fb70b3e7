/*
 * Immutable triple of control ID, display text and value that SlimFilter serializes into, and
 * reads back from, its query-string parameter.
 */
namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SlimFilterSelectedItem
    {
        public SlimFilterSelectedItem(string id, string text, string value)
        {
            this.ID = id;
            this.Text = text;
            this.Value = value;
        }

        public string ID { get; private set; }
        public string Text { get; private set; }
        public string Value { get; private set; }
    }
}
