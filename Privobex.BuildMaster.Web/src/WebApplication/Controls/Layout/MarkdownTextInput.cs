/*
 * Provides a multi-line Markdown text box with a Preview tab whose HTML comes from a server AJAX
 * call. The text box and preview div are created in the constructor, so Text can be used before
 * Initialize runs. Initialize then wraps them in SimpleTabs and passes their IDs and the preview
 * URL to the client entry point through a KnockoutContainer.
 */
using System;
using System.Security;
using System.Web.UI;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Layout
{
    /// <summary>
    /// Multi-line <see cref="ValidatingTextBox"/> with a Text/Preview tab.
    /// </summary>
    internal sealed class MarkdownTextInput : SimpleVirtualCompositeControl
    {
        private readonly ValidatingTextBox txtValue;
        private readonly Div ctlPreview;
        /// <summary>
        /// Built once and shared by all instances. Raw HTML in the input is disabled, single line
        /// breaks become hard breaks, and links get rel=nofollow.
        /// </summary>
        private static readonly Markdig.MarkdownPipeline markdownPipeline = Markdig.MarkdownExtensions.UseNoFollowLinks(Markdig.MarkdownExtensions.UseSoftlineBreakAsHardlineBreak(Markdig.MarkdownExtensions.DisableHtml(new Markdig.MarkdownPipelineBuilder()))).Build();

        public string Text
        {
            get { return this.txtValue.Text; }
            set { this.txtValue.Text = value; }
        }

        public MarkdownTextInput()
        {
            this.txtValue = new ValidatingTextBox
            {
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                Rows = 5
            };
            this.ctlPreview = new Div
            {
                IsIdRequired = true,
                Class = "markdown-preview"
            };
        }

        public static string ConvertToHtml(string input)
        {
            // Null or empty input yields an empty string without running the pipeline.
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            return Markdig.Markdown.ToHtml(input, markdownPipeline);
        }

        protected override void Initialize()
        {
            base.Initialize();

            var ctlPreviewTab = new SimpleTab("Preview", new Div(this.ctlPreview));

            // HeadingTab on the preview tab is assigned only when the SimpleTabs below is
            // constructed, so this argument lambda relies on being run after that.
            var kc = new KnockoutContainer(typeof(MarkdownTextInput))
            {
                EntryPoint = "MarkdownTextInput.Init",
                GetInputArguments = c => new
                {
                    GetPreviewUrl = Privobex.Web.Controls.Ajax.GetUrl((Func<string, string>)GetPreview),
                    InputId = this.txtValue.ID,
                    PreviewHostId = this.ctlPreview.ID,
                    PreviewTabHeadingId = ctlPreviewTab.HeadingTab.ID
                }
            };

            this.Controls.Add(
                new SimpleTabs(
                    new SimpleTab("Text", new Div(this.txtValue)),
                    ctlPreviewTab
                ),
                kc
            );
        }

        [Privobex.Web.Handlers.AjaxMethod]
        [ForceManualTaskValidation]
        private static string GetPreview(string input)
        {
            // Any user with at least one permitted task may request previews; everyone else gets a
            // SecurityException.
            if (!UserContext.Current.CanPerformAnyTask())
                throw new SecurityException("User has no permissions.");

            return ConvertToHtml(input);
        }
    }
}
