/*
 * Renders a help icon next to a hidden dialog that holds the given text, and passes the dialog
 * title in a data-title attribute for the client script. The script resource is requested with the
 * product version as its query string, so its URL changes with each version.
 */
using System;
using System.Collections.Generic;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SmallHelpIcon : SimpleVirtualCompositeControl
    {
        public SmallHelpIcon(string text, bool encoded = true)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            this.Text = new LiteralHtml(text, encoded);
        }

        public LiteralHtml Text { get; }
        public string DialogTitle { get; set; }
        private static string Identifier => SDK.ProductVersion.ToString();

        protected override void Initialize()
        {
            base.Initialize();

            // A null DialogTitle is written as an empty data-title attribute rather than being
            // left out.
            this.Controls.Add(
                new Div(
                    new Span { Class = "small-help-icon" },
                    new Div(this.Text)
                    {
                        Class = "small-help-dialog",
                        Attributes = { { "data-title", this.DialogTitle ?? "" } }
                    }
                )
                {
                    Class = "small-help-icon-container"
                }
            );
        }

        public override IEnumerable<ClientResource> GetClientResources()
        {
            return new JavascriptResource[] { new JavascriptResource("/resources/JQuery/SmallHelpIcon.js?" + Identifier) };
        }
    }
}
