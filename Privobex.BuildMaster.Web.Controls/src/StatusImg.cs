using System;
using System.Globalization;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// The icon of a status, as an img element of <see cref="Size"/> pixels square (14 unless set).
    /// </summary>
    public sealed class StatusImg : Img
    {
        public StatusType Status { get; set; } = StatusType.NotApplicable;
        public int Size { get; set; } = 14;

        /// <summary>The status an execution's status name (Succeeded, Warned, Failed, Executing, Pending) shows.</summary>
        public static StatusType GetExecutionStatus(string executionStatusName)
        {
            switch (executionStatusName)
            {
                case "Succeeded":
                case "Normal":
                    return StatusType.Success;
                case "Warned":
                case "Warning":
                    return StatusType.Warning;
                case "Failed":
                case "Error":
                    return StatusType.Failed;
                case "Executing":
                    return StatusType.Loading;
                case "Pending":
                    return StatusType.Pending;
                default:
                    return StatusType.NotApplicable;
            }
        }

        /// <summary>The icon of an execution's status name.</summary>
        public static StatusImg FromExecutionStatus(string executionStatusName) => new StatusImg { Status = GetExecutionStatus(executionStatusName) };

        /// <summary>The URL of a status's icon.</summary>
        public static string GetStatusImageUrl(StatusType status) => GetImageUrl(status);

        protected override void Initialize()
        {
            this.Src = GetImageUrl(this.Status);
            this.Alt = this.Status.ToString();
            this.Attributes["width"] = this.Size.ToString(CultureInfo.InvariantCulture);
            this.Attributes["height"] = this.Size.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetImageUrl(StatusType status)
        {
            switch (status)
            {
                case StatusType.Success:
                    return "/Resources/Images/Icons/status-success.svg";
                case StatusType.NotApplicable:
                    return "/Resources/Images/Icons/status-na.svg";
                case StatusType.Pending:
                    return "/Resources/Images/Icons/status-pending.svg";
                case StatusType.Loading:
                    return "/Resources/Images/Icons/status-spinner.gif";
                case StatusType.Warning:
                    return "/Resources/Images/Icons/status-warning.svg";
                case StatusType.Failed:
                    return "/Resources/Images/Icons/status-fail.svg";
                default:
                    throw new ArgumentOutOfRangeException(nameof(status));
            }
        }
    }
}
