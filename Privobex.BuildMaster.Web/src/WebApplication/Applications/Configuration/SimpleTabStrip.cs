/*
 * Renders a tab strip as a ul with class tabStrip, one li per tab in list order, with an optional
 * container control drawn in nested divs after the list. The tabs live in SimpleTabList, which
 * also adds each tab to the strip's Controls and removes it from there, so the tabs go through the
 * page lifecycle. The constructor creates an "(add new)" tab with ID __NEW; data binding rebuilds
 * the list from the configured text, URL and ID fields and puts that tab back last. The selected
 * tab is kept as an index, -1 for none, and gets the active class when rendered.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Web.UI.HtmlControls;

using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class SimpleTabStrip : System.Web.UI.WebControls.DataBoundControl, INamingContainer
    {
        #region Fields

        private SimpleTabStrip.SimpleTabContainer _Container;
        private SimpleTabStrip.SimpleTabList _Tabs;
        private HyperLink _NewItemTab;
        private string _DataTextField;
        private string _DataNavigateUrlField;
        private string _DataIdField;
        private bool _RegisterInClientScript;
        /// <summary>
        /// -1 means no tab is selected.
        /// </summary>
        private int _SelectedIndex = -1;
        /// <summary>
        /// Format strings applied to the bound field values; "{0}" shows a value unchanged.
        /// </summary>
        private string _DataTextFormatString = "{0}";
        private string _DataNavigateUrlFormatString = "{0}";
        private string _DataIdFormatString = "{0}";

        #endregion

        #region Constructors

        /// <summary>
        /// Width defaults to 720 pixels; the container is drawn 2 pixels narrower.
        /// </summary>
        public SimpleTabStrip()
        {
            this.Width = Unit.Pixel(720);

            // The new-item tab is the first tab and, until data binding, the only one.
            _NewItemTab = new SimpleTab("(add new)", null, "__NEW");
            Tabs.Add(_NewItemTab);
        }

        #endregion

        #region Tabs Collection

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public SimpleTabStrip.SimpleTabContainer Container
        {
            get { return _Container; }
            // Swapping the container removes the old one from Controls and adds the new one, so at
            // most one container is a child at a time; null just removes it.
            set
            {
                if (_Container != null)
                {
                    this.Controls.Remove(_Container);
                }

                _Container = value;

                if (_Container != null)
                {
                    this.Controls.Add(_Container);
                }
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public SimpleTabStrip.SimpleTabList Tabs
        {
            // Created on first use and bound to this strip, so tab changes reach its Controls.
            get
            {
                if (_Tabs == null)
                    _Tabs = new SimpleTabList(this);

                return _Tabs;
            }
        }

        #endregion

        #region SelectedTab

        public int SelectedIndex
        {
            get
            {
                return _SelectedIndex;
            }

            // Accepts -1 to clear the selection or any index from 0 to Tabs.Count - 1; with three
            // tabs, for example, 3 throws.
            set
            {
                if (value < -1 || value >= Tabs.Count)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _SelectedIndex = value;
            }
        }

        public HyperLink SelectedTab
        {
            get
            {
                if (_SelectedIndex == -1)
                {
                    return null;
                }

                return Tabs[_SelectedIndex];
            }

            // Null clears the selection. Any other tab must already be in Tabs and is stored by
            // its index, so reordering tabs later changes which tab is selected.
            set
            {
                if (value == null)
                {
                    _SelectedIndex = -1;
                    return;
                }

                if (!Tabs.Contains(value))
                {
                    throw new ArgumentOutOfRangeException();
                }

                this._SelectedIndex = Tabs.IndexOf(value);
            }
        }

        #endregion

        #region New Item Tab

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public HyperLink NewItemTab
        {
            get
            {
                return _NewItemTab;
            }

            // The old tab is removed and the new one appended, so the new-item tab ends up last
            // even if the old one was elsewhere.
            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                Tabs.Remove(_NewItemTab);
                _NewItemTab = value;
                Tabs.Add(_NewItemTab);
            }
        }

        #endregion

        #region DataBinding

        /// <summary>
        /// These setters only store field names and formats, which PerformDataBinding reads, so
        /// they must be set before binding.
        /// </summary>
        public void SetDataText(string field)
        {
            _DataTextField = field;
        }
        public void SetDataText(string field, string formatString)
        {
            _DataTextField = field;
            _DataTextFormatString = formatString;
        }

        public void SetDataNavigateUrl(string field)
        {
            _DataNavigateUrlField = field;
        }
        public void SetDataNavigateUrl(string field, string formatString)
        {
            _DataNavigateUrlField = field;
            _DataNavigateUrlFormatString = formatString;
        }

        public void SetDataId(string field)
        {
            _DataIdField = field;
        }
        public void SetDataId(string field, string formatString)
        {
            _DataIdField = field;
            _DataIdFormatString = formatString;
        }

        #region RegisterInClientScript

        public bool RegisterInClientScript
        {
            get
            {
                return _RegisterInClientScript;
            }
            set
            {
                if (value == true)
                    throw new NotImplementedException();

                _RegisterInClientScript = value;
            }
        }

        #endregion

        /// <summary>
        /// The script block is keyed by the strip's type and a fixed name, so it is written once
        /// per page however many strips there are.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            Page.ClientScript.RegisterClientScriptBlock(
                typeof(SimpleTabStrip),
                "RegistrationScript",
                @"function PrivobexBuildMasterWebControlsSimpleTabStrip_registerTabControl(tabId, selTabId)
{
    $(document).ready(function() {
        //do nothing
        //$('#container-2 > ul').tabs({ selected: 1 });
    });
}",
                true
            );

            base.OnInit(e);
        }

        /// <summary>
        /// A null source leaves the current tabs as they are.
        /// </summary>
        protected override void PerformDataBinding(IEnumerable dataSource)
        {
            if (dataSource == null) return;

            // Clear also drops the new-item tab, which is put back at the end after the data tabs.
            this.Tabs.Clear();
            int i = 0;
            foreach (object o in dataSource)
            {
                var item = new SimpleTab();
                // ID and URL stay null when their field is unset; otherwise the field value is
                // formatted with its format string.
                item.ID = string.IsNullOrEmpty(_DataIdField) ? null : DataBinder.GetPropertyValue(o, _DataIdField, _DataIdFormatString).ToString();
                item.NavigateUrl = string.IsNullOrEmpty(_DataNavigateUrlField) ? null : DataBinder.GetPropertyValue(o, _DataNavigateUrlField, _DataNavigateUrlFormatString).ToString();
                // Without a text field the item's own ToString is used, or "(Tab i)" when that is
                // null or empty; for example, a third item whose string is empty becomes "(Tab
                // 2)".
                item.Text = string.IsNullOrEmpty(_DataTextField) ?
                    (o != null && !string.IsNullOrEmpty(o.ToString()) ?
                        o.ToString() :
                        string.Format("(Tab {0})", i)
                    ) :
                    DataBinder.GetPropertyValue(o, _DataTextField, _DataTextFormatString).ToString();
                this.Tabs.Add(item);
                i++;
            }

            this.Tabs.Insert(Tabs.Count, NewItemTab);

            // A selection beyond the new tab count is cleared.
            if (_SelectedIndex >= this.Tabs.Count)
                _SelectedIndex = -1;
        }

        #endregion

        #region Rendering

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Set on every render, replacing any CssClass given to the strip.
            CssClass = "tabStrip";
            base.AddAttributesToRender(writer);
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Ul; }
        }

        /// <summary>
        /// Only the tabs are written inside the ul, in list order; the container is also a child
        /// control but is written after the closing tag.
        /// </summary>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            foreach (HyperLink tab in this.Tabs)
            {
                this.RenderTab(writer, tab);
            }
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            base.RenderEndTag(writer);

            if (this.Container != null)
            {
                // Width is the strip width less 2 pixels, with Width.Value cast to int; 720 gives
                // 718px.
                writer.Write(@"<div style=""width:{0};"" class=""tabStripContainer"">", Unit.Pixel((int)this.Width.Value - 2));
                writer.Write(@"<div class=""tabStripContainerInner"">");

                this.Container.RenderControl(writer);

                writer.Write("</div></div>");
            }
        }

        private void RenderTab(HtmlTextWriter writer, HyperLink tab)
        {
            // Class and style are reset on each render, so a tab that was active earlier does not
            // keep the active class.
            tab.CssClass = null;
            tab.Style.Clear();

            // Compared by reference with the tab at SelectedIndex.
            if (this.SelectedTab == tab)
            {
                tab.CssClass = "active";
            }

            if (this.RegisterInClientScript
                && !string.IsNullOrEmpty(tab.ID)
                && tab.NavigateUrl != null
                && !tab.NavigateUrl.Contains("#"))
            {
                tab.NavigateUrl += "#" + tab.ID;
            }

            writer.Write("<li>");

            tab.RenderControl(writer);

            writer.Write("</li>");
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// Hyperlink tab with view state off, so its text and URL are not kept across postbacks and
        /// must be set again on each request.
        /// </summary>
        public class SimpleTab : HyperLink
        {
            public SimpleTab()
            {
                this.EnableViewState = false;
            }

            public SimpleTab(string text)
                : this()
            {
                this.Text = text;
            }
            public SimpleTab(string text, string navigateUrl)
                : this(text)
            {
                this.NavigateUrl = navigateUrl;
            }
            public SimpleTab(string text, string navigateUrl, string id)
                : this(text, navigateUrl)
            {
                this.ID = id;
            }

            protected override void OnInit(EventArgs e)
            {
                // The naming container must be exactly SimpleTabStrip, so a tab placed in a
                // subclass or anywhere else throws during Init.
                if (NamingContainer.GetType() != typeof(SimpleTabStrip))
                    throw new Exception("SimpleTabItems may only be placed inside of a SimpleTabStrip");

                base.OnInit(e);
            }

            protected override void OnPreRender(EventArgs e)
            {
                // The tooltip falls back to the text, and the Title attribute falls back to the
                // tooltip.
                if (string.IsNullOrEmpty(this.ToolTip))
                {
                    this.ToolTip = this.Text;
                }

                if (string.IsNullOrEmpty(Attributes["Title"]))
                {
                    Attributes["Title"] = this.ToolTip;
                }

                base.OnLoad(e);
                base.OnPreRender(e);
            }
        }

        /// <summary>
        /// Naming container for the content shown under the strip, giving child IDs their own
        /// prefix.
        /// </summary>
        public class SimpleTabContainer : PlaceHolder, INamingContainer
        {
            public SimpleTabContainer() : base() { }
        }

        /// <summary>
        /// List of tabs that also applies every add, insert, remove and clear to the parent strip's
        /// Controls.
        /// </summary>
        public class SimpleTabList : IList<HyperLink>, ICollection
        {
            SimpleTabStrip parentTabStrip;
            List<HyperLink> innerList = new List<HyperLink>();

            public SimpleTabList(SimpleTabStrip parentTabStrip)
            {
                if (parentTabStrip == null) throw new ArgumentNullException("parentTabStrip");
                this.parentTabStrip = parentTabStrip;
            }

            /// <summary>
            /// Returns the first tab whose ID matches, or null; FindByText below does the same by
            /// text.
            /// </summary>
            public HyperLink FindById(string id)
            {
                foreach (HyperLink link in innerList)
                    if (link.ID == id) return link;

                return null;
            }

            public HyperLink FindByText(string text)
            {
                foreach (HyperLink link in innerList)
                    if (link.Text == text) return link;

                return null;
            }

            /// <summary>
            /// Wraps the text and URL in a new SimpleTab.
            /// </summary>
            public void Add(string text, string navigateUrl)
            {
                this.Add(new SimpleTab(text, navigateUrl));
            }

            #region IList<HyperLink> Members

            public int IndexOf(HyperLink item)
            {
                return innerList.IndexOf(item);
            }

            public void Insert(int index, HyperLink item)
            {
                // The control is appended to Controls whatever the index, so Controls order can
                // differ from list order; rendering follows the list.
                parentTabStrip.Controls.Add(item);
                innerList.Insert(index, item);
            }

            public void RemoveAt(int index)
            {
                parentTabStrip.Controls.Remove(innerList[index]);
                innerList.RemoveAt(index);
            }

            public HyperLink this[int index]
            {
                get
                {
                    return innerList[index];
                }
                set
                {
                    innerList[index] = value;
                }
            }

            #endregion

            #region ICollection<HyperLink> Members

            public void Add(HyperLink item)
            {
                parentTabStrip.Controls.Add(item);
                innerList.Add(item);
            }

            public void Clear()
            {
                foreach (HyperLink li in innerList)
                    parentTabStrip.Controls.Remove(li);

                innerList.Clear();
            }

            public bool Contains(HyperLink item)
            {
                return innerList.Contains(item);
            }

            public void CopyTo(HyperLink[] array, int arrayIndex)
            {
                innerList.CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return innerList.Count; }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }

            /// <summary>
            /// Returns false when the tab was not in the list.
            /// </summary>
            public bool Remove(HyperLink item)
            {
                parentTabStrip.Controls.Remove(item);
                return innerList.Remove(item);
            }

            #endregion

            #region IEnumerable<HyperLink> Members

            public IEnumerator<HyperLink> GetEnumerator()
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

            /// <summary>
            /// The explicit ICollection members all delegate to the inner list.
            /// </summary>
            void ICollection.CopyTo(Array array, int index)
            {
                ((ICollection)innerList).CopyTo(array, index);
            }

            int ICollection.Count
            {
                get { return ((ICollection)innerList).Count; }
            }

            bool ICollection.IsSynchronized
            {
                get { return ((ICollection)innerList).IsSynchronized; }
            }

            object ICollection.SyncRoot
            {
                get { return ((ICollection)innerList).SyncRoot; }
            }

            #endregion
        }

        #endregion
    }
}
