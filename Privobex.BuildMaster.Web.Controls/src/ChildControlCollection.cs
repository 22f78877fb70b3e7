using System;
using System.Collections;
using System.Collections.Generic;

using System.Web.UI;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Provides a specialized collection of System.Web.UI.Control objects for use as child controls. On each list modification, updates the child control collection of the parent control.
    /// </summary>
    /// <typeparam name="T">The type of control that is allowed in the list.</typeparam>
    public sealed class ChildControlCollection<T> : IList<T>, ICollection
        where T : System.Web.UI.Control
    {
        // C# does not support "friend" classes, so to retain encapsulation, we'll create the list as public and let the
        // constructor that creates the control link the two together.
        private Control parentControl;

        /// <summary>
        /// Every item here is also in the parent's Controls; each change below updates both.
        /// </summary>
        private List<T> innerList = new List<T>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ChildControlCollection&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="parentControl">The <see cref="Control"/> that uses child control collection.</param>
        public ChildControlCollection(Control parentControl)
        {
            // The parent is fixed for the collection's lifetime and must not be null.
            if (parentControl == null) { throw new ArgumentNullException("parentControl"); }
            this.parentControl = parentControl;
        }

        #region IList<T> Members

        public int IndexOf(T item)
        {
            return innerList.IndexOf(item);
        }
        public void Insert(int index, T item)
        {
            innerList.Insert(index, item);
            // Each insertion is mirrored into the parent's Controls.
            parentControl.Controls.Add(item);
        }
        public void RemoveAt(int index)
        {
            // The control is read from the list before it is removed, so the parent removal must
            // run first.
            parentControl.Controls.Remove(innerList[index]);
            innerList.RemoveAt(index);
        }
        public T this[int index]
        {
            get
            {
                return innerList[index];
            }
            set
            {
                // Null is rejected; the old control leaves the parent before the new one is added.
                if (value == null) { throw new ArgumentNullException("value"); }
                // Remove control at index from parent control.
                parentControl.Controls.Remove(innerList[index]);
                // Set item in the list.
                innerList[index] = value;
                // Add item to the control list.
                parentControl.Controls.Add(innerList[index]);
            }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            innerList.Add(item);
            parentControl.Controls.Add(item);
        }
        public void Clear()
        {
            Control controlToRemove;
                // Only controls held by this list leave the parent; its other children stay.
                foreach (var item in innerList) {
                controlToRemove = item;
                // Remove item from our "child collection";
                parentControl.Controls.Remove(controlToRemove);
            }
            innerList.Clear();
        }
        public bool Contains(T item)
        {
            return innerList.Contains(item);
        }
        public void CopyTo(T[] array, int arrayIndex)
        {
            innerList.CopyTo(array, arrayIndex);
        }
        public int Count
        {
            get { return innerList.Count; }
        }
        public bool IsReadOnly
        {
            // Reports the inner List's value, which is false.
            get { return ((ICollection<T>)innerList).IsReadOnly; }
        }
        public bool Remove(T item)
        {
            bool returnValue = innerList.Remove(item);
            // The parent is touched only when the item was actually in the list.
            if (returnValue) { parentControl.Controls.Remove(item); }
            return returnValue;
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return innerList.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return innerList.GetEnumerator();
        }

        #endregion

        #region ICollection Members


        public void CopyTo(Array array, int index)
        {
            ((ICollection)innerList).CopyTo(array, index);
        }
        public bool IsSynchronized
        {
            get { return ((ICollection)innerList).IsSynchronized; }
        }
        public object SyncRoot
        {
            get { return ((ICollection)innerList).SyncRoot; }
        }

        #endregion
    }
}
