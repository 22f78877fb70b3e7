// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.Controls.ButtonLinks
{
    /// <summary>
    /// A button that posts the page back; on the postback the page raises <see cref="Click"/> and runs
    /// <see cref="ClickAsync"/> (after validating the page when <see cref="CausesValidation"/> is set and only if it is valid).
    /// </summary>
    public class PostBackButtonLink : ButtonLink, IPostBackEventHandler
    {
        public PostBackButtonLink()
        {
        }

        public PostBackButtonLink(string text, Action action)
        {
            this.InnerText = text;
            if (action != null)
                this.Click += (s, e) => action();
        }

        public PostBackButtonLink(string text, EventHandler click)
        {
            this.InnerText = text;
            if (click != null)
                this.Click += click;
        }

        public PostBackButtonLink(string text, Func<object, EventArgs, Task> clickAsync)
        {
            this.InnerText = text;
            if (clickAsync != null)
                this.ClickAsync = () => clickAsync(this, EventArgs.Empty);
        }

        public event EventHandler Click;
        public Func<Task> ClickAsync { get; set; }
        public bool CausesValidation { get; set; } = true;

        private void SetPostBackAttributes()
        {
            if (this.Page == null)
                return;
            this.Href = "#";
            this.Attributes["onclick"] = this.Page.ClientScript.GetPostBackEventReference(this, string.Empty) + ";return false;";
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            this.SetPostBackAttributes();
            base.AddAttributesToRender(writer);
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.SetPostBackAttributes();
            base.WriteHtml(writer);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.Page?.ClientScript.GetPostBackEventReference(this, string.Empty);
        }

        /// <summary>Raises the click (validating first when asked).</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (this.CausesValidation && this.Page != null)
            {
                this.Page.Validate();
                if (!this.Page.IsValid)
                    return;
            }
            this.OnClick(EventArgs.Empty);
        }

        protected virtual void OnClick(EventArgs e)
        {
            this.Click?.Invoke(this, e);
            var handler = this.ClickAsync;
            if (handler != null)
                handler().GetAwaiter().GetResult();
        }
    }
}
