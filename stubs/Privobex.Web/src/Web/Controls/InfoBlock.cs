// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>A short status label: &lt;span class="info-block {type} [solid]"&gt;.</summary>
    public class InfoBlock : Span
    {
        public InfoBlock(params object[] content)
            : base(content)
        {
        }

        public InfoBlock(InfoBlockType blockType, params object[] content)
            : base(content)
        {
            this.BlockType = blockType;
        }

        public InfoBlockType BlockType { get; set; }
        /// <summary>The text shown on hovering over the label (its title attribute).</summary>
        public string Title
        {
            get => this.Attributes["title"];
            set => this.Attributes["title"] = value;
        }
        /// <summary>Filled with the kind's colour (the default) rather than outlined.</summary>
        public bool Solid { get; set; } = true;

        public static InfoBlock Info(params object[] content) => new InfoBlock(InfoBlockType.Information, content);
        public static InfoBlock Success(params object[] content) => new InfoBlock(InfoBlockType.Success, content);
        public static InfoBlock Warning(params object[] content) => new InfoBlock(InfoBlockType.Warning, content);
        public static InfoBlock Error(params object[] content) => new InfoBlock(InfoBlockType.Error, content);
        public static InfoBlock Pending(params object[] content) => new InfoBlock(InfoBlockType.Pending, content);
        public static InfoBlock Executing(params object[] content) => new InfoBlock(InfoBlockType.Executing, content);
        public static InfoBlock Unknown(params object[] content) => new InfoBlock(InfoBlockType.Unknown, content);
        public static InfoBlock Drifted(params object[] content) => new InfoBlock(InfoBlockType.Drifted, content);

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.AddTypeClasses();
            base.WriteHtml(writer);
        }

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            this.AddTypeClasses();
            base.Render(writer);
        }

        private void AddTypeClasses()
        {
            this.Classes.RemoveAll(c => c == "info-block" || c == "solid" || Enum.GetNames(typeof(InfoBlockType)).Any(n => n.ToLowerInvariant() == c));
            this.Classes.Insert(0, "info-block");
            this.Classes.Insert(1, this.BlockType.ToString().ToLowerInvariant());
            if (this.Solid)
                this.Classes.Add("solid");
        }
    }
}
