namespace Privobex.BuildMaster.Web.Controls
{
    using System;
    using System.ComponentModel;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Represents an image which outputs an icon based on a status.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use StatusImg instead.", true)]
    public sealed class StatusImage : Image
    {
        /// <summary>
        /// Represents a set of possible status values which the StatusImage control can use.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public enum Statuses
        {
            /// <summary>
            /// Indicates a successful operation.
            /// </summary>
            Success,
            /// <summary>
            /// Indicates a an operation that was not applicable.
            /// </summary>
            NotApplicable,
            /// <summary>
            /// Indicates a pending operation.
            /// </summary>
            Pending,
            /// <summary>
            /// Indicates a loading operation.
            /// </summary>
            Loading, 
            /// <summary>
            /// Indicates a warning.
            /// </summary>
            Warning,           
            /// <summary>
            /// Indicates a failed operation.
            /// </summary>
            Failed,
            /// <summary>
            /// Indicates additional information.
            /// </summary>
            Info
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public Statuses Status
        {
            get { return this._Status; }
            set { this._Status = value; }
        }
        /// <summary>
        /// This default means a control whose Status is never set renders the not-applicable icon.
        /// </summary>
        private Statuses _Status = Statuses.NotApplicable;

        /// <summary>
        /// Initializes a new instance of the StatusImage class.
        /// </summary>
        public StatusImage()
        {
            // This default of 14 matches the default size used by BuildImageHtml(Statuses).
            this.Height = 14;
            this.Width = 14;
        }

        /// <summary>
        /// Gets or sets the height and width of the image.
        /// </summary>
        public Unit Size
        {
            // Only Height is read back, so if Width was set on its own this getter does not
            // reflect it.
            get { return this.Height; }
            set
            {
                this.Height = value;
                this.Width = value;
            }
        }

        /// <summary>
        /// Outputs the image based on the current status.
        /// </summary>
        /// <param name="writer">Render event.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // ImageUrl is reset at render time, so any value assigned to ImageUrl directly is
            // overwritten by the Status icon.
            this.ImageUrl = StatusImage.GetImageUrl(this.Status);
            base.Render(writer);
        }

        /// <summary>
        /// Builds an image HTML string according to the specified status image.
        /// </summary>
        /// <param name="status">Status image.</param>
        /// <returns>HTML img tag.</returns>
        public static string BuildImageHtml(Statuses status)
        {
            return BuildImageHtml(GetImageUrl(status), 14);
        }

        /// <summary>
        /// Builds an image HTML string according to the specified status image.
        /// </summary>
        /// <param name="status">Status image.</param>
        /// <param name="size">Size of the image.</param>
        /// <returns>HTML img tag.</returns>
        public static string BuildImageHtml(Statuses status, int size)
        {
            return BuildImageHtml(GetImageUrl(status), size);
        }
        private static string BuildImageHtml(string src, int size)
        {
            // "{1}" is used twice so that height and width always match. For example, size 16
            // gives height="16" width="16".
            return string.Format(
                "<img src=\"{0}\" height=\"{1}\" width=\"{1}\" alt=\"\" style=\"border: 0px;\" />",
                src,
                size
            );
        }

        /// <summary>
        /// Gets a relative URL to an image file for the specified status.
        /// </summary>
        /// <param name="status">Status image.</param>
        /// <returns>Relative URL to an image file.</returns>
        public static string GetImageUrl(Statuses status)
        {
            switch (status)
            {
                case Statuses.Success:
                    return "/Resources/Images/Icons/status-success.svg";
                case Statuses.Failed:
                    return "/Resources/Images/Icons/status-fail.svg";
                case Statuses.NotApplicable:
                    return "/Resources/Images/Icons/status-na.svg";
                case Statuses.Pending:
                    return "/Resources/Images/Icons/status-pending.svg";
                case Statuses.Loading:
                    // Loading is the only status that uses an animated gif rather than an svg.
                    return "/Resources/Images/Icons/status-spinner.gif";
                case Statuses.Warning:
                    return "/Resources/Images/Icons/status-warning.svg";
                case Statuses.Info:
                    return "/Resources/Images/Icons/status-info.svg";
                default:
                    // Values cast from integers outside the enum, such as (Statuses)99, end up
                    // here.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
