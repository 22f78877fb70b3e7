/*
 * Lays out a horizontal strip of fixed-size blocks: TimelineItem renders one block with a
 * background bar, a centered link and a description beneath, and Timeline divides its own width
 * evenly among its items and marks the first and last before rendering each. Item and Description
 * are kept as child controls through their setters, which remove any previous value before adding
 * the new one.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    #region TimelineItem

    [ParseChildren(true)]
    [PersistChildren(false)]
    [Obsolete]
    public sealed class TimelineItem : Control
    {
        #region Enums

        public enum Ordinals
        {
            First,
            Middle,
            Last
        }

        #endregion

        #region Construction

        public TimelineItem() { }
        public TimelineItem(ClueTip cluetip) : this() { this.Item = cluetip; }
        /// <summary>
        /// The text is wrapped as a literal in a new PlaceHolder so it passes through the
        /// Description setter and joins Controls.
        /// </summary>
        public TimelineItem(ClueTip cluetip, string description) : this(cluetip)
        {
            var list = new PlaceHolder();
            list.Controls.AddLiteral(description);

            this.Description = list;
        }
        /// <summary>
        /// Every given control is moved into one PlaceHolder, in order, which becomes the
        /// Description.
        /// </summary>
        public TimelineItem(ClueTip cluetip, params Control[] controls) : this(cluetip)
        {
            if (controls == null)
                throw new ArgumentNullException("controls");

            var list = new PlaceHolder();
            foreach (var c in controls)
            {
                list.Controls.Add(c);
            }

            this.Description = list;
        }

        #endregion

        #region Fields

        private ClueTip _Item;
        private ImageTextHyperLink _ItemLink;
        private PlaceHolder _Description;

        /// <summary>
        /// Middle is the default; Timeline sets First and Last on the end items when it renders.
        /// </summary>
        private Ordinals _Ordinal = Ordinals.Middle;
        private Unit _Width = Unit.Pixel(150);
        private Unit _Height = Unit.Pixel(85);

        #endregion

        #region Properties

        /// <summary>
        /// When true, Render writes the assigned ClueTip itself; otherwise it writes the plain link
        /// copy made in the Item setter.
        /// </summary>
        public bool DisplayOldStyleClueTip { get; set; }

        public Ordinals Ordinal
        {
            get { return this._Ordinal; }
            set { this._Ordinal = value; }
        }

        /// <summary>
        /// Only the plain link copy is added to Controls, not the ClueTip.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClueTip Item
        {
            get { return this._Item; }
            set 
            {
                if (this._ItemLink != null)
                    this.Controls.Remove(this._ItemLink);

                this._Item = value;

                if (value != null)
                {
                    // Copies ID, NavigateUrl and ImageUrl at assignment time, so later changes to
                    // the ClueTip do not reach the link.
                    this._ItemLink = new ImageTextHyperLink()
                    {
                        ID = this._Item.ID,
                        NavigateUrl = this._Item.NavigateUrl,
                        ImageUrl = this._Item.ImageUrl,
                    };

                    this.Controls.Add(this._ItemLink);
                }
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public PlaceHolder Description
        {
            get { return this._Description; }
            set 
            {
                if (this._Description != null)
                    this.Controls.Remove(this._Description);

                this._Description = value;

                if (this._Description != null)
                    this.Controls.Add(this._Description);
            }
        }

        public Unit Width
        {
            get { return this._Width; }
            set { this._Width = value; }
        }

        public Unit Height
        {
            get { return this._Height; }
            set { this._Height = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Render reads Description and the chosen link directly, so Description must be set, and
        /// Item too when DisplayOldStyleClueTip is true.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine("<div style=\"float:left;width:{0};height:{1};position:relative;\">",
                this.Width, this.Height);
            writer.Indent++;

            writer.WriteLine("<div style=\"position:absolute;width:{0};\">",
                this.Width);
            writer.Indent++;

            // First yields timeline-background-left.png, Last yields
            // timeline-background-right.png, and Middle yields timeline-background.png.
            writer.WriteLine("<img src=\"/Resources/Images/timeline-background{0}.png\" style=\"width:{1}; height:13px; position: relative; top: 10px;\" />",
                        (this.Ordinal == Ordinals.First) ? "-left" : ((this.Ordinal == Ordinals.Last) ? "-right" : ""),
                        this.Width, this.Height);

            writer.Indent--;
            writer.Write("</div>");



            writer.WriteLine("<div style=\"position:absolute;text-align:center;width:{0};\">",
                this.Width);
            writer.Indent++;

            if (this.DisplayOldStyleClueTip)
                this.Item.RenderControl(writer);
            else
                this._ItemLink.RenderControl(writer);

            writer.Indent--;
            writer.Write("</div>");



            // The description sits 38px below the block's top, under the bar and link.
            writer.WriteLine("<div style=\"position:absolute;text-align:center;width:{0};top:38px;\">",
                this.Width);
            writer.Indent++;

            this.Description.RenderControl(writer);

            writer.Indent--;
            writer.Write("</div>");

            writer.Indent--;
            writer.Write("</div>");
        }

        #endregion
    }

    #endregion

    #region Timeline

    [PersistChildren(false)]
    [ParseChildren(true)]
    [Obsolete]
    public sealed class Timeline : Control
    {
        #region Construction

        public Timeline() { }
        public Timeline(params TimelineItem[] items)
        {
            foreach (var item in items)
            {
                this.Items.Add(item);
            }
        }

        #endregion

        #region Fields

        private ControlCollection<TimelineItem> _Items;
        private Unit _Width = Unit.Pixel(600);

        #endregion

        #region Properties

        public Unit Width
        {
            get { return this._Width; }
            set { this._Width = value; }
        }

        /// <summary>
        /// Created on first access with this control as owner, so items added here become its
        /// children.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ControlCollection<TimelineItem> Items
        {
            get
            {
                if (this._Items == null)
                    this._Items = new ControlCollection<TimelineItem>(this);

                return this._Items;
            }
        }

        #endregion

        #region Methods

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(@"<div style=""width:{0};"">", this.Width);
            writer.Indent++;

            // Ordinals are assigned only to the first and last items; any in between keep the
            // value they already have.
            for (int i = 0; i < this.Items.Count; i++)
            {
                var ti = this.Items[i];

                // With a single item both checks apply and Last wins, since it is assigned after
                // First.
                if (i == 0)
                    ti.Ordinal = TimelineItem.Ordinals.First;

                if (i == (this.Items.Count - 1))
                    ti.Ordinal = TimelineItem.Ordinals.Last;

                // Each item gets an equal share in the timeline's own unit, e.g. 600px over 4
                // items gives 150px each, 100% over 4 gives 25%, and 600px over 7 gives about
                // 85.71px.
                ti.Width = new Unit(this.Width.Value / this.Items.Count, this.Width.Type);

                ti.RenderControl(writer);
            }

            writer.Indent--;
            writer.Write("</div>");
        }

        #endregion
    }

    #endregion
}
