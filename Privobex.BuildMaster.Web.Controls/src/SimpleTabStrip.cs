/*
 * Renders a list of hyperlink tabs as a `<ul>` of `<li>` elements, with an optional content
 * container drawn below it. Tabs live in a `SimpleTabList`, which copies every add and remove into
 * the strip's own `Controls` collection. Data binding rebuilds the tabs from rows, using optional
 * field names and format strings, then appends the "(add new)" tab last. At render time the pixel
 * width is split among a limited number of slots. Any visible tabs beyond that limit go into an
 * "extended" dropdown `<li>`, and `SelectedIndex` decides which tab gets the "active" class.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Proxies;
using System.Web.UI.WebControls.WebParts;
using System.Collections;
using System.Collections.Generic;
namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Data-bound tab strip. It acts as naming container for its tabs, which `SimpleTab.OnInit`
    /// requires.
    /// </summary>
    public class SimpleTabStrip : DataBoundControl, INamingContainer
    {

        /// <summary>
        /// Width goes through the overridden setter, so it must be in pixels. The "(add new)" tab
        /// has ID "__NEW", so a fresh strip already holds one tab before any binding.
        /// </summary>
        public SimpleTabStrip() : base()
        {
            this.Width = Unit.Pixel(720);

            _NewItemTab = new SimpleTab("(add new)", null, "__NEW");
            this.Tabs.Add(_NewItemTab);
        }




        private SimpleTabContainer _Container;
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public SimpleTabContainer Container
        {
            get { return _Container; }
            // Removes the previous container from `Controls` before adding the new one, so
            // reassigning never leaves two children; null just detaches.
            set
            {
                if (_Container != null)
                    this.Controls.Remove(_Container);
                _Container = value;
                if (_Container != null)
                    this.Controls.Add(_Container);
            }
        }

        private SimpleTabList _Tabs;
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public SimpleTabList Tabs
        {
            // Created on first use, because the list needs this strip to keep `Controls` in step
            // with its items.
            get
            {
                if (_Tabs == null)
                    _Tabs = new SimpleTabList(this);
                return _Tabs;
            }
        }


        private int _SelectedIndex = -1;
        /// <summary>
        /// -1 means no selection. The range is checked against the current `Tabs.Count`: with only
        /// the "(add new)" tab present, only -1 and 0 are accepted.
        /// </summary>
        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set
            {
                if (value < -1 || value >= this.Tabs.Count)
                    throw new ArgumentOutOfRangeException();

                _SelectedIndex = value;
            }
        }

        public HyperLink SelectedTab
        {
            get
            {
                if (_SelectedIndex == -1)
                    return null;
                else
                    return this.Tabs[_SelectedIndex];
            }
            // Looks tabs up by reference. A `HyperLink` that is not in `Tabs` throws instead of
            // clearing the selection.
            set
            {
                if (value == null)
                {
                    _SelectedIndex = -1;
                }
                else
                {
                    if (!this.Tabs.Contains(value))
                        throw new ArgumentOutOfRangeException();

                    _SelectedIndex = this.Tabs.IndexOf(value);
                }
            }
        }

        private HyperLink _NewItemTab;
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public HyperLink NewItemTab
        {
            get { return _NewItemTab; }
            // The replacement goes to the end of `Tabs`, and data binding appends it after the
            // bound rows again, so it stays last.
            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                this.Tabs.Remove(_NewItemTab);
                _NewItemTab = value;
                this.Tabs.Add(_NewItemTab);
            }
        }


        private string _DataTextField;
        private string _DataTextFormatString = "{0}";
        /// <summary>
        /// The field name is later read from each row with `DataBinder.GetPropertyValue`; the
        /// format string stays at its default "{0}" unless the two-argument overload is used.
        /// </summary>
        public void SetDataText(string field)
        {
            _DataTextField = field;
        }
        public void SetDataText(string field, string formatString)
        {
            _DataTextField = field;
            this._DataTextFormatString = formatString;
        }

        private string _DataNavigateUrlField;
        private string _DataNavigateUrlFormatString = "{0}";
        public void SetDataNavigateUrl(string field)
        {
            _DataNavigateUrlField = field;
        }
        public void SetDataNavigateUrl(string field, string formatString)
        {
            _DataNavigateUrlField = field;
            _DataNavigateUrlFormatString = formatString;
        }

        private string _DataIdField;
        private string _DataIdFormatString = "{0}";
        public void SetDataId(string field)
        {
            _DataIdField = field;
        }
        public void SetDataId(string field, string formatString)
        {
            _DataIdField = field;
            this._DataIdFormatString = formatString;
        }


        /// <summary>
        /// Only pixel units are allowed, because `RenderChildren` and `RenderEndTag` use
        /// `Width.Value` directly as a pixel count.
        /// </summary>
        public override Unit Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                if (value.IsEmpty)
                    throw new ArgumentNullException();
                if (value.Type != UnitType.Pixel)
                    throw new ArgumentOutOfRangeException("Width must be pixels");

                base.Width = value;
            }
        }

        /// <summary>
        /// Number of slots in the strip. When there are more visible tabs, the last slot holds the
        /// overflow tab and the dropdown arrow.
        /// </summary>
        private int _MaximumTabsToShow = 5;

        public int MaximumTabsToShow
        {
            get { return this._MaximumTabsToShow; }
            set { this._MaximumTabsToShow = value; }
        }


        private bool _RegisterInClientScript;

        public bool RegisterInClientScript
        {
            get { return this._RegisterInClientScript; }
            // Setting true throws, so the flag read in `RenderTab` stays false.
            set
            {
                if (value)
                    throw new NotImplementedException();
                this._RegisterInClientScript = value;
            }
        }





        /// <summary>
        /// The script block is registered under the strip's type and a fixed key, so several strips
        /// on one page share one copy. The function only queues an empty jQuery document-ready
        /// handler.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.Page.ClientScript.RegisterClientScriptBlock(typeof(SimpleTabStrip), "RegistrationScript", @"function PrivobexBuildMasterWebControlsSimpleTabStrip_registerTabControl(tabId, selTabId)
{
    $(document).ready(function() {
        //do nothing
        //$('#container-2 > ul').tabs({ selected: 1 });
    });
}", true);

            base.OnInit(e);
        }


        /// <summary>
        /// A null source leaves the current tabs as they are. Otherwise every tab, the "(add new)"
        /// tab included, is removed from `Tabs` and `Controls` and then rebuilt.
        /// </summary>
        protected override void PerformDataBinding(System.Collections.IEnumerable dataSource)
        {
            if (dataSource == null)
                return;

            this.Tabs.Clear();

            int i = 0;

            foreach (object row in dataSource)
            {
                SimpleTab item = new SimpleTab();

                // ID and NavigateUrl stay null when no field is set for them.
                item.ID = string.IsNullOrEmpty(this._DataIdField) ? null : DataBinder.GetPropertyValue(row, this._DataIdField, this._DataIdFormatString).ToString();
                item.NavigateUrl = string.IsNullOrEmpty(this._DataNavigateUrlField) ? null : DataBinder.GetPropertyValue(row, this._DataNavigateUrlField, this._DataNavigateUrlFormatString).ToString();
                // With no text field, the row's own string is used, or "(Tab i)" when the row is
                // null or prints empty. For example, rows "a", "" and null give "a", "(Tab 1)" and
                // "(Tab 2)".
                item.Text = string.IsNullOrEmpty(this._DataTextField) ? row == null || string.IsNullOrEmpty(row.ToString()) ? string.Format("(Tab {0})", i) : row.ToString() : DataBinder.GetPropertyValue(row, this._DataTextField, this._DataTextFormatString).ToString();

                this.Tabs.Add(item);
                i++;
            }

            //always add the "(new item)" tab at the end
            this.Tabs.Insert(this.Tabs.Count, this.NewItemTab);

            // A selection past the rebuilt list is dropped. For example, index 4 with two rows
            // plus the "(add new)" tab, three tabs in all, becomes -1.
            if (_SelectedIndex >= this.Tabs.Count)
                _SelectedIndex = -1;
        }



        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Overwrites any CssClass set by the page on every render.
            this.CssClass = "tabStrip";
            base.AddAttributesToRender(writer);
        }



        /// <summary>
        /// Hidden tabs take no slot, so all layout counts use this instead of `Tabs.Count`.
        /// </summary>
        private int getVisibleTabCount()
        {
            int retVal = 0;
            foreach (HyperLink item in this.Tabs)
            {
                if (item.Visible)
                    retVal++;
            }

            return retVal;
        }
        /// <summary>
        /// `idx` is a position among visible tabs only. `i` advances just on visible items, so with
        /// tabs A (visible), B (hidden) and C (visible), `idx` 1 returns C. It throws when there
        /// are too few visible tabs.
        /// </summary>
        private HyperLink getVisibleTab(int idx)
        {
            int i = -1;
            foreach (HyperLink item in this.Tabs)
            {
                if (item.Visible)
                    i++;

                if (idx == i)
                    return item;
            }

            throw new ArgumentOutOfRangeException();
        }




        /// <summary>
        /// The control's outer element is a `&lt;ul&gt;`, so `RenderChildren` writes `&lt;li&gt;`
        /// items.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Ul; }
        }

        /// <summary>
        /// Writes only the tabs, not other children. The container is in `Controls` too, but it is
        /// drawn only in `RenderEndTag`.
        /// </summary>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            int visibleTabCount = this.getVisibleTabCount();
            if (visibleTabCount == 0)
                return;

            int itemsToRender = Math.Min(visibleTabCount, this.MaximumTabsToShow);
            bool showMoreButton = visibleTabCount > this.MaximumTabsToShow;

            // Worked example: width 720 with 7 visible tabs and a maximum of 5 gives 5 slots and a
            // dropdown. That is (720 - 15 - 25 - 5*10) / 5 = 126px per tab. With 3 visible tabs
            // and no dropdown it is (720 - 15 - 30) / 3 = 225px.
            Unit tabWidth = Unit.Pixel(System.Convert.ToInt32(System.Math.Round((this.Width.Value - 15 - (showMoreButton ? 25 : 0) - itemsToRender * 10) / (double)itemsToRender)));

            for (int idx = 0; idx < itemsToRender; idx++)
            {
                // With the dropdown shown, the last slot is left for the overflow tab chosen
                // below. For example, visible positions 0–3 are drawn here and position 4 is not.
                if (!showMoreButton || (idx + 1) != itemsToRender) //hack; don't render the last tab if were showing the "more" dropdown
                    this.RenderTab(writer, this.getVisibleTab(idx), tabWidth);
            }

            if (!showMoreButton)
                return;

            // `SelectedIndex` is a raw `Tabs` index, compared here with a visible-slot count. When
            // there is no selection, short-circuiting avoids dereferencing a null `SelectedTab`,
            // and the tab in the last slot is used.
            HyperLink activeExtended = (this.SelectedIndex >= this.MaximumTabsToShow && this.SelectedTab.Visible) ? this.SelectedTab : this.getVisibleTab(this.MaximumTabsToShow - 1);

            this.RenderTab(writer, activeExtended, tabWidth);

            // The dropdown markup is written by hand: an arrow link, then a nested `<ul>` whose
            // entries get no fixed width.
            writer.Write("<li class=\"extended\">");
            writer.Write("<a><img class=\"selector\" src=\"/Resources/Images/icons/menuHead-arrowDown.gif\" width=\"9\" height=\"9\" /></a>");
            writer.Write("<ul>");
            // Starts at the last slot's position, so the tab not chosen for that slot appears in
            // the list and the chosen one is skipped.
            for (int idx = this.MaximumTabsToShow - 1; idx < visibleTabCount; idx++)
            {
                if (!object.ReferenceEquals(this.getVisibleTab(idx), activeExtended))
                    this.RenderTab(writer, this.getVisibleTab(idx));
            }
            writer.Write("</ul>");
            writer.Write("</li>");
           
        }


        /// <summary>
        /// The container is written after the `&lt;ul&gt;` closes, so it sits next to the list
        /// rather than inside it. It is 2px narrower than the strip, so 720 gives 718px.
        /// </summary>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
            base.RenderEndTag(writer);

            if (this.Container != null)
            {
                writer.Write("<div style=\"width:{0};\" class=\"tabStripContainer\">", Unit.Pixel((int)this.Width.Value - 2));
                writer.Write("<div class=\"tabStripContainerInner\">");
                Container.RenderControl(writer);
                writer.Write("</div></div>");
            }
        }


        /// <summary>
        /// Used for dropdown entries; an empty width writes a plain `&lt;li&gt;`.
        /// </summary>
        private void RenderTab(HtmlTextWriter writer, HyperLink tab)
        {
            this.RenderTab(writer, tab, Unit.Empty);
        }
        private void RenderTab(HtmlTextWriter writer, HyperLink tab, Unit width)
        {
            // The same tab objects are rendered on every pass, so the class and style are cleared
            // first. Otherwise a previously active tab would keep "active".
            tab.CssClass = null; //reset it; change it if selected
            tab.Style.Clear(); //reset it; change it if selected

            if (object.ReferenceEquals(this.SelectedTab, tab))
            {
                tab.CssClass = "active";
            }

            // Adds "#" plus the tab ID to the URL, unless it already contains a "#".
            if (this.RegisterInClientScript && !string.IsNullOrEmpty(tab.ID) && tab.NavigateUrl != null)
            {
                if (!tab.NavigateUrl.Contains("#"))
                    tab.NavigateUrl += ("#" + tab.ID);
            }

            // `Unit.Empty` means no width style on the `<li>`.
            if (width == Unit.Empty)
                writer.Write("<li>");
            else
                writer.Write("<li style=\"width:{0}\">", width.ToString());

            tab.RenderControl(writer);
            writer.Write("</li>");
        }


        #region Nested Types


        /// <summary>
        /// Keeps the parent strip's `Controls` in step with the list: `Add` and `Insert` add the
        /// tab as a child, and `Remove`, `RemoveAt` and `Clear` take it out. The indexer setter
        /// changes only the list.
        /// </summary>
        public class SimpleTabList : System.Collections.Generic.IList<HyperLink>, System.Collections.ICollection
        {
            private SimpleTabStrip parentTabStrip;

            public SimpleTabList(SimpleTabStrip parentTabStrip)
            {
                if (parentTabStrip == null)
                    throw new ArgumentNullException("parentTabStrip");

                this.parentTabStrip = parentTabStrip;
            }

            /// <summary>
            /// Returns the first tab whose ID matches exactly, or null.
            /// </summary>
            public HyperLink FindById(string id)
            {
                foreach (HyperLink item in this.innerList)
                {
                    if (item.ID == id)
                        return item;
                }

                return null;
            }
            public HyperLink FindByText(string text)
            {
                foreach (HyperLink item in this.innerList)
                {
                    if (item.Text == text)
                        return item;
                }

                return null;
            }
            /// <summary>
            /// The tab created here has no ID.
            /// </summary>
            public void Add(string text, string navigateUrl)
            {
                this.Add(new SimpleTab(text, navigateUrl));
            }


            private List<HyperLink> innerList = new List<HyperLink>();


            public int IndexOf(HyperLink item)
            {
                return this.innerList.IndexOf(item);
            }

            public void Insert(int index, HyperLink item)
            {
                // `Controls.Add` appends, so child order may differ from list order. Rendering
                // follows the list.
                this.parentTabStrip.Controls.Add(item);
                this.innerList.Insert(index, item);
            }

            public void RemoveAt(int index)
            {
                this.parentTabStrip.Controls.Remove(this.innerList[index]);
                this.innerList.RemoveAt(index);
            }

            public HyperLink this[int index]
            {
                get
                {
                    return this.innerList[index];
                }
                set
                {
                    this.innerList[index] = value;
                }
            }

            public void Add(HyperLink item)
            {
                this.parentTabStrip.Controls.Add(item);
                this.innerList.Add(item);
            }

            /// <summary>
            /// Every tab is detached from `Controls` before the list is emptied, so no orphaned
            /// children stay behind.
            /// </summary>
            public void Clear()
            {
                foreach (HyperLink item in this.innerList)
                {
                    this.parentTabStrip.Controls.Remove(item);
                }

                this.innerList.Clear();
            }

            public bool Contains(HyperLink item)
            {
                return this.innerList.Contains(item);
            }

            public void CopyTo(HyperLink[] array, int arrayIndex)
            {
                this.innerList.CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return this.innerList.Count; }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }

            /// <summary>
            /// The `Controls` removal happens even when the item is not in the list; the return
            /// value reflects only the list.
            /// </summary>
            public bool Remove(HyperLink item)
            {
                this.parentTabStrip.Controls.Remove(item);
                return this.innerList.Remove(item);
            }

            public System.Collections.Generic.IEnumerator<HyperLink> GetEnumerator()
            {
                return this.innerList.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.innerList.GetEnumerator();
            }



            #region ICollection Members

            void System.Collections.ICollection.CopyTo(Array array, int index)
            {
                ((System.Collections.ICollection)this.innerList).CopyTo(array, index);
            }

            int System.Collections.ICollection.Count
            {
                get { return ((System.Collections.ICollection)this.innerList).Count; }
            }

            bool System.Collections.ICollection.IsSynchronized
            {
                get { return ((System.Collections.ICollection)this.innerList).IsSynchronized; }
            }

            object System.Collections.ICollection.SyncRoot
            {
                get { return ((System.Collections.ICollection)this.innerList).SyncRoot; }
            }

            #endregion
        }
        public class SimpleTabContainer : System.Web.UI.WebControls.PlaceHolder, INamingContainer
        {
        }

        #endregion
    }
    /// <summary>
    /// Hyperlink tab with view state turned off, so its text and URL are not persisted between
    /// requests and must be set again, by binding or construction.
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
            // Requires the naming container's exact type to be `SimpleTabStrip`, so a tab inside a
            // subclass of the strip also throws.
            if (this.NamingContainer.GetType() != typeof(SimpleTabStrip))
                throw new Exception("SimpleTabItems may only be placed inside of a SimpleTabStrip");

            base.OnInit(e);
        }
        /// <summary>
        /// ToolTip defaults to Text, and the "Title" attribute defaults to ToolTip. Both are filled
        /// only when empty, so values the page sets are kept.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (string.IsNullOrEmpty(this.ToolTip))
                this.ToolTip = this.Text;

            if (string.IsNullOrEmpty(this.Attributes["Title"]))
                this.Attributes["Title"] = this.ToolTip;

            base.OnLoad(e);
            base.OnPreRender(e);
        }
    }
}
