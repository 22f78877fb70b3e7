namespace Privobex.BuildMaster.Web.Controls
{
    public partial class SecuredLink
    {
        /// <summary>Whether the link opens in the page around the pop-up that shows it (the top window) rather than in the pop-up.</summary>
        public bool RedirectParentPage
        {
            get => this.Target == "_top";
            set => this.Target = value ? "_top" : null;
        }
    }
}
