/*
 * Lays out a row of filter snippets, plain text or expandable lists, as a two-row table, and keeps
 * snippet values in a cookie between requests. Snippets are declared as inner children, and the
 * collection adds each one to this control's Controls as well as keeping its own ordered list. At
 * Init, if the cookie named by PersistenceKeyName exists, each persistable snippet with a SubKey
 * loads its value from the matching subkey. At PreRender, the same snippets write their current
 * values into a fresh cookie. Render puts labels in the first row and hidden expandable panels in
 * the second, linked by element ids built from ID and snippet index.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Collections;
using System.Web;
using System.ComponentModel;

namespace Privobex.BuildMaster.Web.Controls
{
    [Browsable(false)]
    [ParseChildren(true)]
    [PersistChildren(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class FilterString :
        Control,
        INamingContainer
    {
        public string PersistenceKeyName { get; set; }


        /// <summary>
        /// Created on first access so that it can be bound to this control as its parent.
        /// </summary>
        private ChildControlCollection<FilterStringSnippet> _Snippets;
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ChildControlCollection<FilterStringSnippet> Snippets
        {
            get
            {
                if (this._Snippets == null)
                    this._Snippets = new ChildControlCollection<FilterStringSnippet>(this);

                return this._Snippets;
            }
        }

        public FilterStringSnippet this[int index]
        {
            get { return this.Snippets[index]; }
        }
        /// <summary>
        /// Linear search comparing Name case-sensitively; returns the first match. Throws when name
        /// is null or when no snippet carries it.
        /// </summary>
        public FilterStringSnippet this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException("name");

                foreach (var v in this.Snippets)
                {
                    if (name.Equals(v.Name))
                        return v;
                }

                throw new ArgumentOutOfRangeException("name");
            }
        }

        public FilterString()
        {
            this.Init += this.FilterString_Init;
            this.PreRender += this.FilterString_PreRender;
        }

        /// <summary>
        /// Does nothing when no key is set or the request has no such cookie. Empty subkey values
        /// are not passed on, so those snippets keep their own defaults.
        /// </summary>
        private void FilterString_Init(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.PersistenceKeyName) || this.Page.Request.Cookies[this.PersistenceKeyName] == null)
                return;

            var cookie = this.Page.Request.Cookies[this.PersistenceKeyName];
            for (var i = 0; i < this.Snippets.Count; i++)
            {
                var s = this.Snippets[i] as IExternallyPersistable;
                if (s != null && !string.IsNullOrEmpty(s.SubKey))
                {
                    if (!string.IsNullOrEmpty(cookie[s.SubKey]))
                        s.LoadPersistedValue(cookie[s.SubKey]);
                }
            }
        }
        /// <summary>
        /// EnsureID makes ID non-null for the element ids written in Render. A new cookie replaces
        /// the old one on every request, even when no subkey gets a value. No expiry is set, so it
        /// is a session cookie.
        /// </summary>
        private void FilterString_PreRender(object sender, EventArgs e)
        {
            this.EnsureID();

            if (string.IsNullOrEmpty(this.PersistenceKeyName))
                return;

            var cookie = new HttpCookie(this.PersistenceKeyName);
            for (var i = 0; i < this.Snippets.Count; i++)
            {
                var s = this.Snippets[i] as IExternallyPersistable;
                if (s != null && !string.IsNullOrEmpty(s.SubKey))
                {
                    var t = s.SavePersistedValue();
                    if (!string.IsNullOrEmpty(t))
                        cookie[s.SubKey] = t;
                }
            }

            this.Page.Response.Cookies.Add(cookie);
        }
        /// <summary>
        /// Renders nothing when there are no snippets or the control is hidden.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (this.Snippets.Count == 0 || !this.Visible)
                return;

            writer.Write("<table border=\"0\" class=\"filterString\" cellpadding=\"0\" cellspacing=\"0\" id=\"{0}\">", this.ID);

            writer.Write("<tr>");
            for (var i = 0; i < this.Snippets.Count; i++)
            {
                var snippet = this.Snippets[i];
                var expandable = snippet as ExpandableFilterStringSnippet;

                if (snippet.NoSpace)
                    writer.Write("<td style=\"padding-right:0em\">");
                else
                    writer.Write("<td>");

                // An expandable snippet shows only a link with its current text. Clicking it
                // toggles the panel with id ID_f{i} in the second row, so ID "filters" and index 2
                // give "filters_f2".
                if (expandable == null)
                    snippet.RenderControl(writer);
                else
                {
                    writer.Write(
                        "<a class=\"expandable\" onclick=\"JavaScript:$('#{0}_f{1}').css('position','absolute').slideToggle();\">{2}</a>",
                        this.ID,
                        i,
                        HttpUtility.HtmlEncode(expandable.GetExpandText())
                    );
                }

                writer.Write("</td>");
            }
            writer.Write("</tr>");

            writer.Write("<tr>");
            for (var i = 0; i < this.Snippets.Count; i++)
            {
                var snippet = this.Snippets[i];
                var expandable = snippet as ExpandableFilterStringSnippet;

                if (snippet.NoSpace)
                    writer.Write("<td style=\"padding-right:0em\">");
                else
                    writer.Write("<td>");

                // Other snippets get an empty cell here, keeping the column count equal to the
                // first row. Each panel is hidden by inline script right after it is written.
                if (expandable != null)
                {
                    writer.Write("<div class=\"expandableContainer\" id=\"{0}_f{1}\">", this.ID, i);
                    expandable.RenderControl(writer);
                    writer.Write("</div>");
                    writer.Write("<script type=\"text/javascript\">$('#{0}_f{1}').hide();</script>", this.ID, i);
                }

                writer.Write("</td>");
            }
            writer.Write("</tr>");

            writer.Write("</table>");
        }

        /// <summary>
        /// A list that mirrors each add, insert, replace, remove and clear into the parent's
        /// Controls, so that snippets take part in the page lifecycle. Indexes come from the inner
        /// list; on Insert the parent's Controls order does not follow, because Controls.Add
        /// appends.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class ChildControlCollection<T> :
            IList<T>,
            ICollection
            where T : Control
        {
            private Control parentControl;
            private List<T> innerList = new List<T>();

            public ChildControlCollection(Control parentControl)
            {
                if (parentControl == null)
                    throw new ArgumentNullException("parentControl");

                this.parentControl = parentControl;
            }

            public int IndexOf(T item)
            {
                return this.innerList.IndexOf(item);
            }
            public void Insert(int index, T item)
            {
                this.innerList.Insert(index, item);
                this.parentControl.Controls.Add(item);
            }
            public void RemoveAt(int index)
            {
                this.parentControl.Controls.Remove(this.innerList[index]);
                this.innerList.RemoveAt(index);
            }
            /// <summary>
            /// The setter rejects null, then removes the old control from the parent before adding
            /// the new one.
            /// </summary>
            public T this[int index]
            {
                get { return this.innerList[index]; }
                set
                {
                    if (value == null)
                        throw new ArgumentNullException("value");

                    this.parentControl.Controls.Remove(this.innerList[index]);
                    this.innerList[index] = value;
                    this.parentControl.Controls.Add(this.innerList[index]);
                }
            }
            public void Add(T item)
            {
                this.innerList.Add(item);
                this.parentControl.Controls.Add(item);
            }
            public void Clear()
            {
                foreach (T v in innerList)
                {
                    var ctlToRemove = (Control)v;
                    this.parentControl.Controls.Remove(ctlToRemove);
                }
                this.innerList.Clear();
            }
            public bool Contains(T item)
            {
                return this.innerList.Contains(item);
            }
            public void CopyTo(T[] array, int arrayIndex)
            {
                this.innerList.CopyTo(array, arrayIndex);
            }
            public int Count
            {
                get { return this.innerList.Count; }
            }
            public bool IsReadOnly
            {
                get { return ((IList<T>)this.innerList).IsReadOnly; }
            }
            /// <summary>
            /// The parent's Controls are touched only when the item was actually in the list.
            /// </summary>
            public bool Remove(T item)
            {
                bool removed = this.innerList.Remove(item);
                if (removed)
                    this.parentControl.Controls.Remove(item);

                return removed;
            }
            public IEnumerator<T> GetEnumerator()
            {
                return this.innerList.GetEnumerator() as IEnumerator<T>;
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.innerList.GetEnumerator() as IEnumerator;
            }
            public void CopyTo(Array array, int index)
            {
                ((ICollection)this.innerList).CopyTo(array, index);
            }
            public bool IsSynchronized
            {
                get { return ((ICollection)this.innerList).IsSynchronized; }
            }
            public object SyncRoot
            {
                get { return ((ICollection)this.innerList).SyncRoot; }
            }
        }

        /// <summary>
        /// Base for cells in the row. Name is the key for the string indexer, and NoSpace removes
        /// the cell's right padding in both rows.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract class FilterStringSnippet : Control
        {
            [PersistenceMode(PersistenceMode.Attribute)]
            public string Name { get; set; }

            [PersistenceMode(PersistenceMode.Attribute)]
            public bool NoSpace { get; set; }
        }

        /// <summary>
        /// GetExpandText supplies the text of the link that toggles this snippet's panel.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract class ExpandableFilterStringSnippet : FilterStringSnippet
        {
            protected internal abstract string GetExpandText();
        }

        /// <summary>
        /// SubKey names the cookie subkey. The load method receives the stored text at Init, and
        /// the save method returns the text to store at PreRender, where null or empty stores
        /// nothing.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public interface IExternallyPersistable
        {
            void LoadPersistedValue(string valueText);
            string SavePersistedValue();
            string SubKey { get; }
        }
    }
}
