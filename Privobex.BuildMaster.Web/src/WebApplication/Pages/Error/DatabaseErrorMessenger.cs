using System;
using System.Text;
using Privobex.BuildMaster.Data;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Error
{
    /// <summary>
    /// Writes the web application's error messages to the log the error log pages read
    /// (LogMessages); a failure to write is dropped, so logging never breaks a request.
    /// </summary>
    internal sealed class DatabaseErrorMessenger : IMessenger
    {
        public void Message(IMessage message)
        {
            if (message == null || message.Level < MessageLevel.Error)
                return;

            try
            {
                DB.LogMessages_AddMessage(
                    Message_Text: message.Message ?? string.Empty,
                    Message_Level: (int)message.Level,
                    Category_Name: message.Category,
                    Details_Bytes: message.Details == null ? null : Encoding.UTF8.GetBytes(message.Details)
                );
            }
            catch
            {
            }
        }
    }
}
