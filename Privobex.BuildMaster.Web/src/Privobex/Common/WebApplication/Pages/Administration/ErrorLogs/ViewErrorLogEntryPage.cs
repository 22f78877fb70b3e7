/*
 * Shows one log message in a modal window as a set of labelled fields with a close button. The
 * message is loaded by the MessageId taken from the query string. Its details bytes are decoded as
 * UTF-8 and rendered line by line, and its level is shown through GetInfoBlock.
 */
using System;
using System.Linq;
using System.Text;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.Pages.Administration.ErrorLogs
{
    [CanonicalUrl("/administration/error-log/entry")]
    [Tag("audit")]
    [SecuredTaskRequired(SecuredTasks.Administration_Read)]
    [PageTitle("View Error Message")]
    [ModalPage(Width = 775, MinimumHeight = 400)]
    [Privobex.Licensing.LicenseNotRequired]
    internal sealed class ViewErrorLogEntryPage : SharedSimplePage
    {
        /// <summary>
        /// Required: unlike the list page's arguments, it has no IsOptional setting and no default.
        /// </summary>
        [QueryStringArgument]
        public int MessageId { get; set; }

        public static string BuildUrl(int messageId) => HttpArgumentProvider.BuildUrl<ViewErrorLogEntryPage>(SimplePageBase.Arg(nameof(MessageId), messageId));

        protected override void CreateChildControls()
        {
            var msg = DB.LogMessages_GetMessage(this.MessageId);

            ISimpleControl details;
            // When the details are null, an italic 'none' is shown instead.
            if (msg.Details_Bytes != null)
            {
                var text = PrivobexLib.UTF8Encoding.GetString(msg.Details_Bytes);
                // Splits on LF or CRLF, HTML-encodes each line, then joins the lines with <br/>,
                // so line breaks render while the text itself stays encoded; for example
                // "a<b\r\nc" becomes "a&lt;b<br/>c".
                details = new LiteralHtml(string.Join("<br/>", System.Text.RegularExpressions.Regex.Split(text, "\\r?\\n").Select(System.Web.HttpUtility.HtmlEncode)), false);
            }
            else
            {
                details = new Web.Controls.SimpleHtml.I("none");
            }

            this.MainContent.Add(
                new SlimFormField("Logged:", FormatUtcDateTime(msg.Logged_Date)),
                new SlimFormField("Level:", GetInfoBlock((Diagnostics.MessageLevel)msg.Message_Level)),
                new SlimFormField("Category:", msg.Category_Name ?? "N/A"),
                new SlimFormField("Message:", msg.Message_Text),
                new SlimFormField("Details:", details),
                new Privobex.Web.Controls.Layout.ActionButtonContainer(new Web.Controls.ButtonLinks.CloseModalButtonLink())
            );
        }

        /// <summary>
        /// Uses the same level-to-style pairs as the list page's map and adds a label. Any other
        /// value falls to Unknown with the Exception style instead of throwing.
        /// </summary>
        private static InfoBlock GetInfoBlock(Diagnostics.MessageLevel level)
        {
            switch (level)
            {
                case Diagnostics.MessageLevel.Debug:       return new InfoBlock("Debug") { BlockType = InfoBlockType.Default, Solid = false };
                case Diagnostics.MessageLevel.Information: return new InfoBlock("Information") { BlockType = InfoBlockType.Note, Solid = false };
                case Diagnostics.MessageLevel.Warning:     return new InfoBlock("Warning") { BlockType = InfoBlockType.Warning, Solid = false };
                case Diagnostics.MessageLevel.Error:       return new InfoBlock("Error") { BlockType = InfoBlockType.Error, Solid = false };
                default:                                   return new InfoBlock("Unknown") { BlockType = InfoBlockType.Exception, Solid = false };
            }
        }
    }
}
