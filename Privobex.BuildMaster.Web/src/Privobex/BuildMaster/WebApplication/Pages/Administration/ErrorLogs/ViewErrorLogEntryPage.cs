/*
 * Shows a single log message, chosen by id, in a modal page. The page lists the logged date, a
 * level badge, the category, the message text and the details. The details bytes are decoded as
 * UTF-8 and split into lines. Each line is HTML-encoded on its own and the lines are joined with
 * line breaks.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.Diagnostics;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.WebApplication.Pages.Administration.ErrorLogs
{
    [CanonicalUrl("/administration/error-log/entry")]
    [SecuredTaskRequired(BuildMasterSecuredTask.DiagnosticsErrorLogViewEvents)]
    [PageTitle("View Error Message")]
    [ModalPage(Width = 775, MinimumHeight = 400)]
    [LicenseNotRequired]
    internal sealed class ViewErrorLogEntryPage : Web.WebApplication.Pages.BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int MessageId { get; set; }

        /// <summary>
        /// The error log list builds each row's link with this method.
        /// </summary>
        public static string BuildUrl(int messageId) => HttpArgumentProvider.BuildUrl<ViewErrorLogEntryPage>(Arg(nameof(MessageId), messageId));

        protected override void CreateChildControls()
        {
            var message = DB.LogMessages_GetMessage(this.MessageId);

            ISimpleControl detailsControl;
            if (message.Details_Bytes != null)
            {
                string detailsString = PrivobexLib.UTF8Encoding.GetString(message.Details_Bytes);
                // The split handles both \r\n and \n line endings. Encoding each line before the
                // join escapes markup in the text but keeps the inserted <br/> tags. For example,
                // "a<b\r\nc" becomes "a&lt;b<br/>c".
                detailsControl = new LiteralHtml(string.Join("<br/>", (from l in Regex.Split(detailsString, @"\r?\n") select HttpUtility.HtmlEncode(l)).ToArray()));
            }
            else
            {
                // When no details were stored, an italic "none" is shown.
                detailsControl = new I("none");
            }
            this.MainContent.Add(
                new SlimFormField("Logged:", WUtil.FormatUtcDateTime(message.Logged_Date)),
                new SlimFormField("Level:", GetInfoBlock((MessageLevel)message.Message_Level)),
                new SlimFormField("Category:", message.Category_Name ?? "N/A"),
                new SlimFormField("Message:", message.Message_Text),
                new SlimFormField("Details:", detailsControl),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// The level colors match those on the list page, with Information shown in the Success
        /// style. Any value that is not one of the four levels falls to "Unknown" with the Other
        /// style, so no value makes this method throw.
        /// </summary>
        private static InfoBlock GetInfoBlock(MessageLevel level)
        {
            switch (level)
            {
                case MessageLevel.Debug:
                    return new InfoBlock("Debug")
                    {
                        BlockType = InfoBlockType.Debug,
                        Solid = false
                    };
                case MessageLevel.Information:
                    return new InfoBlock("Information")
                    {
                        BlockType = InfoBlockType.Success,
                        Solid = false
                    };
                case MessageLevel.Warning:
                    return new InfoBlock("Warning")
                    {
                        BlockType = InfoBlockType.Warning,
                        Solid = false
                    };
                case MessageLevel.Error:
                    return new InfoBlock("Error")
                    {
                        BlockType = InfoBlockType.Error,
                        Solid = false
                    };
                default:
                    return new InfoBlock("Unknown")
                    {
                        BlockType = InfoBlockType.Other,
                        Solid = false
                    };
            }
        }
    }
}
