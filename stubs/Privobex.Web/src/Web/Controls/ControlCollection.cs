// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>A typed list of child controls kept in step with its owner's <see cref="Control.Controls"/>.</summary>
    public sealed class ControlCollection<T> : IList<T>, IReadOnlyList<T>
        where T : Control
    {
        private readonly Control owner;
        private readonly List<T> items = new List<T>();

        public ControlCollection(Control owner) => this.owner = owner ?? throw new ArgumentNullException(nameof(owner));

        public T this[int index]
        {
            get => this.items[index];
            set
            {
                this.owner.Controls.Remove(this.items[index]);
                this.items[index] = value;
                this.owner.Controls.Add(value);
            }
        }

        public int Count => this.items.Count;
        public bool IsReadOnly => false;

        public void Add(T item)
        {
            if (item == null)
                return;
            this.items.Add(item);
            this.owner.Controls.Add(item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                this.Add(item);
        }

        public void Insert(int index, T item)
        {
            int position = index < this.items.Count ? this.owner.Controls.IndexOf(this.items[index]) : this.owner.Controls.Count;
            this.items.Insert(index, item);
            this.owner.Controls.AddAt(position < 0 ? this.owner.Controls.Count : position, item);
        }

        public void RemoveAt(int index)
        {
            this.owner.Controls.Remove(this.items[index]);
            this.items.RemoveAt(index);
        }

        public bool Remove(T item)
        {
            if (!this.items.Remove(item))
                return false;
            this.owner.Controls.Remove(item);
            return true;
        }

        public void Clear()
        {
            foreach (var item in this.items)
                this.owner.Controls.Remove(item);
            this.items.Clear();
        }

        public int IndexOf(T item) => this.items.IndexOf(item);
        public bool Contains(T item) => this.items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => this.items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => this.items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
