// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>Buttons or links in a line of text: &lt;span class="inline-button-container"&gt; (with "small" when <see cref="Small"/>).</summary>
    public class InlineButtonContainer : Span
    {
        public InlineButtonContainer(params object[] content)
            : base(content)
        {
            this.Classes.Add("inline-button-container");
        }

        public bool Small { get; set; }

        protected override void Initialize()
        {
            if (this.Small)
                this.Classes.Add("small");
            base.Initialize();
        }
    }
}
