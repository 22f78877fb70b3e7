/*
 * Shows one log message in a modal dialog, reached from the error log list by message id.
 * CreateChildControls loads the message and renders its date, level, category, text and details,
 * while GetInfoBlock turns the numeric level into a styled label. The details bytes are decoded as
 * UTF-8 and HTML-encoded line by line before being inserted as literal HTML.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Licensing;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ErrorLogs
{
    [Tag("audit")]
    [CanonicalUrl("/administration/error-log/entry")]
    [SecuredTaskRequired(SecuredTask.ManageServerConfiguration)]
    [PageTitle("View Error Message")]
    [ModalPage(Width = 775, MinimumHeight = 400)]
    [LicenseNotRequired]
    internal sealed class ViewErrorLogEntryPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int MessageId { get; set; }

        public static string BuildUrl(int messageId)
        {
            // The id travels as the MessageId query-string argument, which fills the MessageId
            // property when the page loads.
            return HttpArgumentProvider.BuildUrl<ViewErrorLogEntryPage>(
                Arg("MessageId", messageId)
            );
        }

        protected override void CreateChildControls()
        {
            LogMessages_Extended msg = DB.LogMessages_GetMessage(this.MessageId);

            ISimpleControl detailsContent;
            if (msg.Details_Bytes != null)
            {
                // The details are stored as raw bytes and decoded as UTF-8 text here.
                string str = PrivobexLib.UTF8Encoding.GetString(msg.Details_Bytes);
                // Each line is HTML-encoded before being joined with line breaks, so the text
                // cannot inject markup; for example "a<b\r\nc" becomes "a&lt;b<br/>c".
                detailsContent = new LiteralHtml(string.Join("<br/>", Regex.Split(str, @"\r?\n").Select(s => HttpUtility.HtmlEncode(s))), false);
            }
            else
            {
                // Messages without details show an italic "none" instead of an empty field.
                detailsContent = new SimpleHtml.I("none");
            }

            base.MainContent.Add(
                 new SlimFormField("Logged:", msg.Logged_Date?.ToLocalTime()),
                 new SlimFormField("Level:", GetInfoBlock((MessageLevel)msg.Message_Level)),
                 new SlimFormField("Category:", msg.Category_Name ?? "N/A"),
                 new SlimFormField("Message:", msg.Message_Text),
                 new SlimFormField("Details:", detailsContent),
                 new ActionButtonContainer(new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// Any level outside the four known values gets an "Unknown" label with the SecureResource
        /// style instead of throwing.
        /// </summary>
        private static InfoBlock GetInfoBlock(MessageLevel level)
        {
            switch (level)
            {
                case MessageLevel.Debug:
                    return new InfoBlock("Debug") { BlockType = InfoBlockType.Debug, Solid = false };
                case MessageLevel.Information:
                    return new InfoBlock("Information") { BlockType = InfoBlockType.Information, Solid = false };
                case MessageLevel.Warning:
                    return new InfoBlock("Warning") { BlockType = InfoBlockType.Warning, Solid = false };
                case MessageLevel.Error:
                    return new InfoBlock("Error") { BlockType = InfoBlockType.Error, Solid = false };
                default:
                    return new InfoBlock("Unknown") { BlockType = InfoBlockType.SecureResource, Solid = false };
            }
        }
    }
}
