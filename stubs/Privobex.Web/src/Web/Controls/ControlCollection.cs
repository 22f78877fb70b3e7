// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// The typed child controls of an owner (a control's markup-declared items): each item added is also one of the
    /// owner's <see cref="Control.Controls"/>, so it takes part in the owner's life cycle and view state.
    /// </summary>
    public sealed class ControlCollection<T> : IList<T>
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
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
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
                throw new ArgumentNullException(nameof(item));
            this.items.Add(item);
            this.owner.Controls.Add(item);
        }

        public void Insert(int index, T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            this.items.Insert(index, item);
            this.owner.Controls.Add(item);
        }

        public bool Remove(T item)
        {
            if (!this.items.Remove(item))
                return false;
            this.owner.Controls.Remove(item);
            return true;
        }

        public void RemoveAt(int index) => this.Remove(this.items[index]);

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
