/*
 * Offers a single choice among items as an expandable filter snippet, shown as hidden radio
 * buttons driven by links that post back. The chosen value is kept in view state under "val", and
 * the item list with its selection index is kept in control state. Items' Selected flags come
 * first, and the stored value is the fallback. EnsureSelectedItem reconciles the two before the
 * selection is read, saved or rendered. Posted values and cookie values go through ViewStateValue
 * and then clear the flags, so the next EnsureSelectedItem picks the item by value.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web;
using Privobex.Web.Controls;
using System.Collections.Specialized;

namespace Privobex.BuildMaster.Web.Controls
{
    [Browsable(false)]
    [ParseChildren(true, "Items")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class ListSnippet :
        FilterString.ExpandableFilterStringSnippet,
        FilterString.IExternallyPersistable,
        IPostBackDataHandler
    {
        #region Events

        /// <summary>
        /// Key object under which SelectionChanged handlers are kept in the control's Events list.
        /// </summary>
        private static readonly object EventSelectionChanged = new object();
        public event EventHandler SelectionChanged
        {
            add { this.Events.AddHandler(EventSelectionChanged, value); }
            remove { this.Events.RemoveHandler(EventSelectionChanged, value); }
        }
        private void OnSelectionChanged(EventArgs e)
        {
            var h = this.Events[EventSelectionChanged] as EventHandler;
            if (h != null)
                h(this, e);
        }

        #endregion

        private List<ListSnippetItem> _Items = new List<ListSnippetItem>();

        private ListSnippetItem _SelectedItem;

        public ListSnippet()
        {
            // Registration is what makes the page call LoadControlState and SaveControlState for
            // this control.
            this.Init += (s, e) =>
            {
                // register for control state
                this.Page.RegisterRequiresControlState(this);
            };
            this.PreRender += (s, e) =>
            {
                this.EnsureID();
                this.EnsureSelectedItem();
            };
        }

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public List<ListSnippetItem> Items
        {
            get { return this._Items; }
        }

        /// <summary>
        /// The getter re-runs the reconciliation on each read.
        /// </summary>
        public ListSnippetItem SelectedItem
        {
            get
            {
                this.EnsureSelectedItem();
                return this._SelectedItem;
            }
            // Clears every flag, then marks the given item and stores its value. With null, the
            // stored value is left as it was, so the next read selects the item matching it again.
            // An item not in Items throws.
            set
            {
                this._SelectedItem = null;
                this.ClearSelection();
                if (value == null)
                    return;

                if (!this.Items.Contains(value))
                    throw new ArgumentException("Item does not exist in the Items.", "value");

                this._SelectedItem = value;
                this._SelectedItem.Selected = true;
                this.ViewStateValue = this._SelectedItem.Value;
            }
        }

        private string ViewStateValue
        {
            get { return this.ViewState["val"] as string; }
            set { this.ViewState["val"] = value; }
        }

        /// <summary>
        /// Picks, in order: the first item flagged Selected, clearing later flags; then the first
        /// item whose Value ordinally equals the stored value; then the first item. The result's
        /// value is written back. For example, flags on items 1 and 3 leave only item 1, and with
        /// no flags a stored "b" among values "a","b" selects index 1. This needs at least one
        /// item, because the last fallback reads Items[0].
        /// </summary>
        private void EnsureSelectedItem()
        {
            this._SelectedItem = null;
            foreach (var v in this.Items)
            {
                if (v.Selected)
                {
                    if (this._SelectedItem == null)
                        this._SelectedItem = v;
                    else
                        v.Selected = false;
                }
            }
            if (this._SelectedItem == null && !string.IsNullOrEmpty(this.ViewStateValue))
            {
                foreach (var v in this.Items)
                {
                    if (string.Equals(this.ViewStateValue, v.Value, StringComparison.Ordinal))
                    {
                        v.Selected = true;
                        this._SelectedItem = v;

                        break;
                    }
                }
            }
            if (this._SelectedItem == null)
            {
                this.Items[0].Selected = true;
                this._SelectedItem = this.Items[0];
            }

            if (this._SelectedItem != null)
                this.ViewStateValue = this._SelectedItem.Value;
        }

        private void ClearSelection()
        {
            this._SelectedItem = null;
            for (var i = 0; i < this.Items.Count; i++)
            {
                this.Items[i].Selected = false;
            }
        }

        protected internal override string GetExpandText()
        {
            return this.SelectedItem.Text;
        }

        /// <summary>
        /// Every radio is named by UniqueID, so the form posts the checked item's value under this
        /// control's key for LoadPostData. Each link checks its hidden radio and then posts back
        /// for this control. The checked state comes from ViewStateValue, already settled by
        /// EnsureSelectedItem in PreRender.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            for (var i = 0; i < this.Items.Count; i++)
            {
                var item = this.Items[i];
                var options = new PostBackOptions(this, item.Value) { AutoPostBack = true };

                writer.WriteLine("<div class=\"listSnippetItem\">");
                writer.Indent++;

                writer.WriteLine(
                    "<input type=\"radio\" id=\"{0}_{1}\" name=\"{2}\" value=\"{3}\" style=\"margin-right:5px;\" {4}/>",
                    this.ID,
                    i,
                    this.UniqueID,
                    HttpUtility.HtmlEncode(item.Value),
                    (item.Value == ViewStateValue) ? "checked=\"checked\" " : string.Empty
                );
                writer.WriteLine("<script type=\"text/javascript\">$('#{0}_{1}').hide();</script>", this.ID, i);
                writer.Write(
                    "<a href=\"javascript:void(0);\" onclick=\"{0}\">{1}</a>",
                    string.Format("$('#{0}_{1}').attr('checked',true);{2}", this.ID, i, this.Page.ClientScript.GetPostBackEventReference(new PostBackOptions(this))),
                    HttpUtility.HtmlEncode(item.Text)
                );

                writer.Indent--;
                writer.WriteLine("</div>");
            }

            // Without script the radios stay visible, and this button submits the form so the
            // choice still posts.
            writer.Write("<noscript><input type=\"submit\" value=\"Set Value\" /></noscript>");
        }

        /// <summary>
        /// The cookie text becomes the stored value, and clearing the flags makes the next
        /// reconciliation select by it, or fall back to the first item when nothing matches.
        /// </summary>
        void FilterString.IExternallyPersistable.LoadPersistedValue(string valueText)
        {
            this.ViewStateValue = valueText;
            this.ClearSelection();
        }
        string FilterString.IExternallyPersistable.SavePersistedValue()
        {
            return this.SelectedItem.Value;
        }

        public string SubKey { get; set; }

        /// <summary>
        /// Returns true only when the posted value differs ordinally from the stored one. The page
        /// then calls RaisePostDataChangedEvent, which raises SelectionChanged.
        /// </summary>
        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            var oldValue = this.ViewStateValue;
            var value = postCollection[postDataKey];

            // really the only value we're collecting here is the selected item
            if (!string.Equals(oldValue, value, StringComparison.Ordinal))
            {
                this.ViewStateValue = value;
                this.ClearSelection();

                return true;
            }

            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            this.OnSelectionChanged(EventArgs.Empty);
        }
        /// <summary>
        /// Rebuilds Items from the parallel text and value arrays and flags the saved index. An
        /// index of -1 flags nothing, leaving reconciliation to the stored value or the first item.
        /// </summary>
        protected override void LoadControlState(object savedState)
        {
            var triplet = savedState as Triplet;
            if (triplet == null)
                return;

            var texts = (string[])triplet.First;
            var values = (string[])triplet.Second;
            var selectedIndex = (int)triplet.Third;

            this._Items.Clear();
            for (var i = 0; i < texts.Length; i++)
            {
                this.Items.Add(
                    new ListSnippetItem
                    {
                        Text = texts[i],
                        Value = values[i],
                        Selected = selectedIndex == i
                    }
                );
            }

            this.EnsureSelectedItem();
        }
        /// <summary>
        /// Reconciles first so that exactly one flag is set, then saves texts, values and that
        /// index in the layout LoadControlState reads back.
        /// </summary>
        protected override object SaveControlState()
        {
            this.EnsureSelectedItem();

            var texts = new string[this.Items.Count];
            var values = new string[this.Items.Count];
            var selectedIndex = -1;
            for (var i = 0; i < this.Items.Count; i++)
            {
                texts[i] = this.Items[i].Text;
                values[i] = this.Items[i].Value;
                if (this.Items[i].Selected)
                    selectedIndex = i;
            }
            return new Triplet(texts, values, selectedIndex);
        }
    }

    /// <summary>
    /// Holds one choice. Selected is a working flag that ListSnippet reconciles against its stored
    /// value.
    /// </summary>
    [Serializable]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class ListSnippetItem
    {
        public ListSnippetItem()
        {
        }
        public ListSnippetItem(string text, string value)
        {
            this.Text = text;
            this.Value = value;
        }
        public bool DisplaySeparator { get; set; }
        public bool Selected { get; set; }
        public string Value { get; set; }

        [PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)]
        public string Text { get; set; }
    }
}
