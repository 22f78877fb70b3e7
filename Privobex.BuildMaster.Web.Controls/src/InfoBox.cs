using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// The message panel of the older pages and extension editors: the library's info box, whose
    /// kinds they name as <c>InfoBox.InfoBoxTypes.X</c>.
    /// </summary>
    public class InfoBox : Privobex.Web.Controls.InfoBox
    {
        public InfoBox(params object[] content)
            : base(content)
        {
        }

        public InfoBox(InfoBoxType boxType, params object[] content)
            : base(boxType, content)
        {
        }

        /// <summary>The box's content, which the older pages fill through a collection initializer.</summary>
        public System.Web.UI.ControlCollection Content => this.Controls;

        /// <summary>The kinds of box the older callers name, as the library's <see cref="InfoBoxType"/>.</summary>
        public static new class InfoBoxTypes
        {
            public const InfoBoxType Information = InfoBoxType.Information;
            public const InfoBoxType Warning = InfoBoxType.Warning;
            public const InfoBoxType Warn = InfoBoxType.Warning;
            public const InfoBoxType Error = InfoBoxType.Error;
            public const InfoBoxType Success = InfoBoxType.Success;
            public const InfoBoxType Question = InfoBoxType.Question;
            public const InfoBoxType Help = InfoBoxType.Help;
            public const InfoBoxType Alert = InfoBoxType.Warning;
            public const InfoBoxType Notice = InfoBoxType.Notice;
            public const InfoBoxType Note = InfoBoxType.Note;
            public const InfoBoxType Android = InfoBoxType.Information;
        }
    }
}
