/*
 * Small HTML controls: a back link with its own CSS class, a version of it that points to the
 * admin overview, and a spacer.
 */
namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class GoBackToAdminLink : GoBackLink
    {
        public GoBackToAdminLink()
        {
            // The base GoBackLink constructor runs first, so this line replaces its "Go Back" text
            // while keeping the go-back-link class.
            this.InnerText = "« Back to Admin";
            this.Href = Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AdministrationOverviewPage.BuildUrl();

        }
    }
    internal class GoBackLink : Privobex.Web.Controls.SimpleHtml.A
    {
        public GoBackLink() : base()
        {
            this.Class = "go-back-link";
            this.InnerText = "« Go Back";
        }
    }

    internal sealed class Spacer : System.Web.UI.LiteralControl
    {
        public Spacer()
        {
            // A non-breaking space is used because the browser would collapse an ordinary space
            // into nothing.
            this.Text = "&nbsp;";
        }
    }
}
