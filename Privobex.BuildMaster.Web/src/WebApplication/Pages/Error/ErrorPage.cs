/*
 * Shows an error page with a message that comes either from the constructor or from the
 * FullMessage query value, and sets the HTTP status of the response. BuildUrl and ErrorMessage are
 * a round trip: BuildUrl cuts the exception text to 1000 characters, compresses it with Deflate as
 * UTF-8 and stores it in Base64 as FullMessage, and ErrorMessage reverses those steps. The status
 * code, which is 500 unless the constructor sets another, decides which advice paragraphs are
 * shown. The empty privilege validator means the page makes no privilege check of its own.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.Licensing;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Error
{
    [LicenseNotRequired]
    [CanonicalUrl("/error")]
    [PageTitle("Error")]
    internal sealed class ErrorPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Set only by the three-argument constructor. When it is not null it wins over
        /// FullMessage, so that query value is never decoded.
        /// </summary>
        private readonly string message;
        [QueryStringArgument(IsOptional = true)]
        public string FullMessage { get; set; }
        /// <summary>
        /// Reverses BuildUrl: Base64 decode, inflate, then read UTF-8. A null FullMessage, bad
        /// Base64 or corrupt compressed data all throw, and the catch turns every such case into an
        /// empty string, so the details box renders empty and the page does not fail.
        /// </summary>
        private string ErrorMessage
        {
            get
            {
                if (this.message != null)
                    return this.message;

                try
                {
                    using (var ms = new MemoryStream(Convert.FromBase64String(this.FullMessage), false))
                    using (var ds = new DeflateStream(ms, CompressionMode.Decompress))
                    using (var sr = new StreamReader(ds, PrivobexLib.UTF8Encoding))
                        return sr.ReadToEnd();
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// With the parameterless constructor this stays at 500, and only the three-argument
        /// constructor changes it.
        /// </summary>
        private HttpStatusCode StatusCode { get; set; } = HttpStatusCode.InternalServerError;

        public ErrorPage()
        {
        }
        /// <summary>
        /// Sets the title, the message and the status code together, so one call shapes both the
        /// banner and which advice paragraphs appear.
        /// </summary>
        public ErrorPage(HttpStatusCode statusCode, string errorTitle, string errorDetails)
        {
            this.Title = errorTitle;
            this.message = errorDetails;
            this.StatusCode = statusCode;
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Runs after base initialization and writes the chosen code to the response, so a page
            // built with NotFound answers with 404 while still rendering this content.
            this.Context.Response.StatusCode = (int)this.StatusCode;
        }

        /// <summary>
        /// Exception text longer than 1000 characters is cut before compressing, which bounds the
        /// query string. For example, a 4000-character stack trace keeps only its first 1000
        /// characters, and ErrorMessage later shows exactly those.
        /// </summary>
        public static string BuildUrl(Exception ex)
        {
            using (var ms = new MemoryStream())
            {
                // The inner using block must end before ms.ToArray: disposing the writer and the
                // DeflateStream flushes the last compressed block, and without that the Base64
                // data would be cut short. The true argument (leaveOpen) keeps ms open after the
                // DeflateStream is disposed.
                using (var ds = new DeflateStream(ms, CompressionLevel.Optimal, true))
                using (var sw = new StreamWriter(ds, PrivobexLib.UTF8Encoding))
                {
                    var message = ex.ToString();
                    if (message.Length > 1000)
                        message = message.Substring(0, 1000);

                    sw.Write(message);
                }

                return BuildHttpArgsUrl<ErrorPage>(Arg("FullMessage", Convert.ToBase64String(ms.ToArray())));
            }
        }

        protected override void CreateChildControls()
        {
            // Hides the navigation bar and the app search box on this page.
            this.HeadContent.Add(new StyleBlock(@"#navigation-bar, #header-app-search { display: none; }"));

            // The message is HTML-encoded before newlines become <br /> tags, so its text shows
            // literally and only the added tags act as markup. The paragraphs below use Visible to
            // match the status: the outdated-link note shows for 404, the settings advice for 500
            // and the access help for 403.
            this.MainContent.Add(
                new Banner(this.Title),
                new ContentContainer
                {
                    new H2("Error Details:"),
                    new Div
                    {
                        Style = "overflow: auto; min-height: 100px; border: 1px dotted #A00; padding: 10px; color: #A00;",
                        InnerHtml = HttpUtility.HtmlEncode(this.ErrorMessage).Replace("\n", "<br />")
                    },
                    new H2("What can I do about this?"),
                    new P("This is most likely due to an old or outdated hyperlink or redirection.")
                    {
                        Visible = this.StatusCode == HttpStatusCode.NotFound
                    },
                    new P(
                        "If the error message is unhelpful or cryptic, more advanced users may want to set the ",
                        new B("Web.CustomErrorPageEnabled"),
                        " property under ",
                        new A("All Settings") { Href = AllSettingsPage.BuildUrl("Web.CustomErrorPageEnabled") },
                        " to ",
                        new B("off"),
                        " to see more information when an error occurs. This setting will re-enable the infamous \"Yellow Screen of Death\" ",
                        "where you'll be able to see a stack trace in addition to any error messages."
                    ) {
                        // Shown only for 500, the default status, so any error page reached
                        // through BuildUrl includes this advice.
                        Visible = this.StatusCode == HttpStatusCode.InternalServerError
                    },
                    new SimpleVirtualCompositeControl
                    {
                        Visible = this.StatusCode == HttpStatusCode.Forbidden,
                        Controls =
                        {
                            new P("If you believe you have received this message in error, please contact your BuildMaster System Administrator to grant you access to a role that contains the listed tasks."),
                            new ButtonLink
                            {
                                Href = LogOffPage.BuildUrl(),
                                InnerText = "Log In as a Different User",
                                Visible = !Privobex.BuildMaster.BuildMasterConfig.Web.IntegratedAuthenticationEnabled
                            }
                        }
                    },
                    new H2("Help!"),
                    new P("If you're not sure what is causing this problem, ask your BuildMaster administrator for help. If you are the BuildMaster administrator, both the BuildMaster community and Privobex support staff are ready to help:"),
                    new Ul(
                        new Li("Browse or ask a question on the ", new A("https://support.vendor.example/questions?utm_source=buildmaster61", "Privobex Support Q&A") { Target = "_blank" }),
                        new Li("Submitting a ",new A("https://support.vendor.example/submit-ticket?utm_source=buildmaster61", "support ticket") { Target = "_blank" }, " on the Privobex website")
                    )
                }
            );
        }

        /// <summary>
        /// Left empty, so no privilege check blocks this page.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
        }
    }
}
