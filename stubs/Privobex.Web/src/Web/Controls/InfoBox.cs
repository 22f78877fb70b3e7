// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>A message panel: &lt;div class="info-box {type}"&gt; holding its content.</summary>
    public class InfoBox : Div
    {
        /// <summary>The box kinds of the older API; each maps to the <see cref="InfoBoxType"/> of its meaning.</summary>
        public enum InfoBoxTypes
        {
            Information, Info, INFORMATION, Warning, Warn, WarningMessage, Error, Note, Notice, Notification, Confirm, Success,
            Help, Question, Attention, Alert, Critical, Important, ImportantMessage, Optional, Recommendation,
            NotEnoughLicenses, CircaAdmin, Android
        }

        public InfoBox(params object[] content)
            : this(InfoBoxType.Information, content)
        {
        }

        public InfoBox(InfoBoxType boxType, params object[] content)
            : base(content)
        {
            this.BoxType = boxType;
        }

        public InfoBox(InfoBoxTypes boxType, params object[] content)
            : this(Map(boxType), content)
        {
        }

        public InfoBoxType BoxType { get; set; }

        public static InfoBox Info(params object[] content) => new InfoBox(InfoBoxType.Information, content);
        public static InfoBox Warning(params object[] content) => new InfoBox(InfoBoxType.Warning, content);
        public static InfoBox Error(params object[] content) => new InfoBox(InfoBoxType.Error, content);
        public static InfoBox Success(params object[] content) => new InfoBox(InfoBoxType.Success, content);

        private static InfoBoxType Map(InfoBoxTypes type)
        {
            switch (type)
            {
                case InfoBoxTypes.Warning:
                case InfoBoxTypes.Warn:
                case InfoBoxTypes.WarningMessage:
                case InfoBoxTypes.Attention:
                case InfoBoxTypes.Alert:
                case InfoBoxTypes.Important:
                case InfoBoxTypes.ImportantMessage:
                case InfoBoxTypes.NotEnoughLicenses:
                    return InfoBoxType.Warning;
                case InfoBoxTypes.Error:
                case InfoBoxTypes.Critical:
                    return InfoBoxType.Error;
                case InfoBoxTypes.Success:
                case InfoBoxTypes.Confirm:
                    return InfoBoxType.Success;
                case InfoBoxTypes.Note:
                    return InfoBoxType.Note;
                case InfoBoxTypes.Notice:
                case InfoBoxTypes.Notification:
                    return InfoBoxType.Notice;
                case InfoBoxTypes.Help:
                    return InfoBoxType.Help;
                case InfoBoxTypes.Question:
                    return InfoBoxType.Question;
                default:
                    return InfoBoxType.Information;
            }
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.AddTypeClasses();
            base.WriteHtml(writer);
        }

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            this.AddTypeClasses();
            base.Render(writer);
        }

        private void AddTypeClasses()
        {
            if (!this.Classes.Contains("info-box"))
                this.Classes.Insert(0, "info-box");
            foreach (var name in Enum.GetNames(typeof(InfoBoxType)))
                this.Classes.Remove(name.ToLowerInvariant());
            this.Classes.Insert(1, this.BoxType.ToString().ToLowerInvariant());
        }
    }
}
