// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The attributes of an <see cref="Element"/>, in the order they were set; a missing one reads as null.</summary>
    public sealed class ElementAttributeCollection : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        public string this[string name]
        {
            get
            {
                int i = this.IndexOf(name);
                return i >= 0 ? this.items[i].Value : null;
            }
            set
            {
                int i = this.IndexOf(name);
                if (value == null)
                {
                    if (i >= 0)
                        this.items.RemoveAt(i);
                }
                else if (i >= 0)
                {
                    this.items[i] = new KeyValuePair<string, string>(this.items[i].Key, value);
                }
                else
                {
                    this.items.Add(new KeyValuePair<string, string>(name, value));
                }
            }
        }

        public int Count => this.items.Count;
        public string[] AllKeys => this.items.Select(i => i.Key).ToArray();

        public void Add(string name, string value) => this[name] = value;
        public void Add(string name, object value) => this[name] = value?.ToString();
        public bool ContainsKey(string name) => this.IndexOf(name) >= 0;

        public bool Remove(string name)
        {
            int i = this.IndexOf(name);
            if (i < 0)
                return false;
            this.items.RemoveAt(i);
            return true;
        }

        public void Clear() => this.items.Clear();

        private int IndexOf(string name)
        {
            for (int i = 0; i < this.items.Count; i++)
            {
                if (string.Equals(this.items[i].Key, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => this.items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
