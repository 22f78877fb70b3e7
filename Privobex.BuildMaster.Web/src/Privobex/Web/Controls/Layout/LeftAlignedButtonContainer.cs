using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>
    /// Aligns buttons to the left
    /// </summary>
    public class LeftAlignedButtonContainer : Div
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LeftAlignedButtonContainer"/> class.
        /// </summary>
        public LeftAlignedButtonContainer()
        {
            // Every constructor adds the "left-aligned" class, so the alignment does not depend on
            // which overload is used.
            this.Classes.Add("left-aligned");
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="LeftAlignedButtonContainer"/> class.
        /// </summary>
        /// <param name="content">Buttons to align to the left</param>
        public LeftAlignedButtonContainer(object content)
            : base(content)
        {
            this.Classes.Add("left-aligned");
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="LeftAlignedButtonContainer"/> class.
        /// </summary>
        /// <param name="content">Buttons to align to the left</param>
        public LeftAlignedButtonContainer(params object[] content)
            : base(content)
        {
            // A single object argument binds to the object overload, not this params one.
            this.Classes.Add("left-aligned");
        }
    }
}
