/*
 * Edits the proxy settings held in BuildMasterConfig.Proxy through one mode select: 0 for no
 * proxy, 1 for the system proxy settings, 2 for manual host, port, credentials and bypass list.
 * The Test button builds a one-off request from the values currently in the form, not the saved
 * config, and reports the outcome in an info block. Save writes the config and sets the
 * process-wide WebRequest.DefaultWebProxy. It then asks the hosting environment to shut down,
 * restarts the service and closes the modal. A client script shows the manual fields only when
 * mode 2 is chosen.
 */
using System;
using System.IO;
using System.Net;
using System.Web.Hosting;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.Licensing;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.Security;
#pragma warning disable 0618, 1591

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration
{
    [LicenseNotRequired]
    [PageTitle(PageTitle)]
    [ModalPage]
    [CanonicalUrl("/administration/proxy-configuration")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSystemSettings)]
    internal sealed class ProxyConfigurationPage : BuildMasterSimplePage
    {
        public const string PageTitle = "Proxy Configuration";

        /// <summary>
        /// Only changes the wording of the second option's label.
        /// </summary>
        private static string SystemName => PrivobexLib.IsWindows ? "Windows" : "system";

        public static string BuildUrl()
        {
            return BuildUrlBase<ProxyConfigurationPage>();
        }

        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();
            // Adds the side-by-side stylesheet on top of the base page resources.
            this.GetSideBySideStyleSheetResource();
        }

        protected override void CreateChildControls()
        {
            // The three selected flags cannot be true together, so exactly one option starts
            // selected: disabled gives 0, enabled with UseDefault gives 1, and enabled without it
            // gives 2.
            var ddlProxyUse = new Select(
                new Option("No Proxy", "0", !BuildMasterConfig.Proxy.Enabled),
                new Option("Use " + SystemName + " proxy settings", "1", BuildMasterConfig.Proxy.Enabled && BuildMasterConfig.Proxy.UseDefault),
                new Option("Manual configuration", "2", BuildMasterConfig.Proxy.Enabled && !BuildMasterConfig.Proxy.UseDefault)
            )
            {
                ID = "ddlProxyUse"
            };

            var txtHost = new ValidatingTextBox
            {
                Text = BuildMasterConfig.Proxy.Host
            };

            var txtPort = new ValidatingTextBox
            {
                Type = ValidationDataType.Integer,
                Text = BuildMasterConfig.Proxy.Port.ToString()
            };

            var txtUserName = new ValidatingTextBox
            {
                Text = BuildMasterConfig.Proxy.UserName
            };

            var txtPassword = new PasswordTextBox
            {
                Text = BuildMasterConfig.Proxy.Password
            };

            var txtExcludeURLs = new ValidatingTextBox
            {
                TextMode = TextBoxMode.MultiLine,
                Rows = 4,
                Text = String.Join(Environment.NewLine, BuildMasterConfig.Proxy.BypassUrls ?? new string[0])
            };

            var chkBypassLocal = new SimpleCheckBox
            {
                Text = "Bypass local addresses",
                Checked = BuildMasterConfig.Proxy.BypassOnLocal
            };

            // The test request falls back to this DefaultText, through CoalesceString with the
            // typed text.
            var txtTestUrl = new ValidatingTextBox
            {
                DefaultText = "http://proxy-test.example"
            };

            // Stays hidden until a test runs. The handler then shows it and sets its type to
            // success or error.
            var ctlConnectionMessage = new InfoBlock { Visible = false, Solid = false };

            var btnTest = new PostBackButtonLink
            {
                InnerText = "Test"
            };
            btnTest.Classes.Add("button");
            btnTest.Classes.Add("small");
            btnTest.Classes.Add("solid");
            btnTest.Classes.Add("blue");
            // Works only from the current form values, so settings can be tried before saving.
            // Nothing is stored.
            btnTest.Click += (s, e) =>
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(AH.CoalesceString(txtTestUrl.Text, txtTestUrl.DefaultText));
                    request.UserAgent = string.Format("ProGet/{0} ({1})", typeof(BuildMasterConfig).Assembly.GetName().Version, Environment.OSVersion);
                    if (ddlProxyUse.SelectedValue == "0")
                    {
                        // With a null Proxy, HttpWebRequest connects directly.
                        request.Proxy = null;
                    }
                    else if (ddlProxyUse.SelectedValue == "1")
                    {
                        request.Proxy = WebRequest.DefaultWebProxy;
                    }
                    else
                    {
                        // Same construction as the default proxy in the Save handler, but from
                        // form fields. Keep the two in step.
                        request.Proxy = new WebProxy
                        {
                            BypassProxyOnLocal = chkBypassLocal.Checked,
                            BypassList = String.IsNullOrEmpty(txtExcludeURLs.Text) ? new string[0] : txtExcludeURLs.Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries),
                            Address = new UriBuilder("http", txtHost.Text, AH.ParseInt(txtPort.Text).GetValueOrDefault()).Uri,
                            Credentials = new System.Net.NetworkCredential(txtUserName.Text, txtPassword.Text)
                        };
                    }

                    // GetResponse throws on connection failures and on error status codes, so
                    // reaching the next line means success. Any exception ends in the catch, which
                    // shows its message.
                    request.GetResponse();
                    ctlConnectionMessage.Visible = true;
                    ctlConnectionMessage.Controls.AddLiteral("Success!");
                    ctlConnectionMessage.BlockType = InfoBlockType.Success;
                }
                catch (Exception ex)
                {
                    ctlConnectionMessage.Visible = true;
                    ctlConnectionMessage.Controls.AddLiteral("Test failed: " + ex.Message);
                    ctlConnectionMessage.BlockType = InfoBlockType.Error;
                }
            };

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save Proxy Settings"
            };
            btnSave.Click += (s, e) =>
            {
                // Mode 0 clears the host, the bypass settings and the credentials. Port and
                // UseDefault keep their stored values.
                if (ddlProxyUse.SelectedValue == "0")
                {
                    BuildMasterConfig.Proxy.Enabled = false;
                    BuildMasterConfig.Proxy.Host = "";
                    BuildMasterConfig.Proxy.BypassOnLocal = false;
                    // An empty bypass list is stored as a one-element array holding an empty
                    // string, not as an empty array. The manual branch does the same.
                    BuildMasterConfig.Proxy.BypassUrls = new[] { "" };
                    BuildMasterConfig.Proxy.Password = "";
                    BuildMasterConfig.Proxy.UserName = "";
                }
                else if (ddlProxyUse.SelectedValue == "1")
                {
                    // Mode 1 changes only the two flags. The stored manual host, port and
                    // credentials stay as they were.
                    BuildMasterConfig.Proxy.Enabled = true;
                    BuildMasterConfig.Proxy.UseDefault = true;
                }
                else
                {
                    BuildMasterConfig.Proxy.Host = txtHost.Text ?? "";
                    // .Value requires the port text to parse to a number.
                    BuildMasterConfig.Proxy.Port = AH.ParseInt(txtPort.Text).Value;
                    BuildMasterConfig.Proxy.UseDefault = false;
                    BuildMasterConfig.Proxy.Enabled = true;
                    BuildMasterConfig.Proxy.BypassOnLocal = chkBypassLocal.Checked;
                    BuildMasterConfig.Proxy.BypassUrls = String.IsNullOrEmpty(txtExcludeURLs.Text) ? new[] { "" } : txtExcludeURLs.Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    BuildMasterConfig.Proxy.Password = txtPassword.Text ?? "";
                    BuildMasterConfig.Proxy.UserName = txtUserName.Text ?? "";
                }

                // The process-wide default proxy is replaced right away from the config just
                // written, before the restart below.
                if (BuildMasterConfig.Proxy.UseDefault)
                {
                    WebRequest.DefaultWebProxy = null;
                }
                else
                {
                    // Built from the saved values rather than the form. When the proxy is
                    // disabled, the default is set to null.
                    WebRequest.DefaultWebProxy = BuildMasterConfig.Proxy.Enabled
                        ? new WebProxy
                        {
                            BypassProxyOnLocal = BuildMasterConfig.Proxy.BypassOnLocal,
                            BypassList = BuildMasterConfig.Proxy.BypassUrls ?? new string[0],
                            Address = new UriBuilder("http", BuildMasterConfig.Proxy.Host, BuildMasterConfig.Proxy.Port).Uri,
                            Credentials = new System.Net.NetworkCredential(BuildMasterConfig.Proxy.UserName, BuildMasterConfig.Proxy.Password)
                        }
                        : null;
                }

                // These run only after the config and the default proxy are set. The modal is
                // closed last.
                HostingEnvironment.InitiateShutdown();
                ServiceUtil.Restart();

                this.CloseModalWindow(true);
            };

            var ctlManualConfiguration = new Div(
                new SlimFormField("Proxy host/server:", txtHost),
                new SlimFormField("Port:", txtPort),
                new SlimFormField("User name:", txtUserName),
                new SlimFormField("Password:", txtPassword),
                new SlimFormField("Exclude URLs:", txtExcludeURLs) { HelpText = "By default, all external requests will pass through the proxy unless they're explicitly listed here. URLs should be separated with newlines." },
                new SlimFormField("Bypass local:", chkBypassLocal) { HelpText = "When Bypass Local Addresses is set, requests to local Internet resources do not use the proxy server. Local requests are identified by the lack of a period (.) in the URI, as in http://webserver/, or access the local server, including http://localhost, http://loopback, or http://127.0.0.1." }
            )
            {
                ID = "ctlManualConfiguration"
            };

            MainContent.Add(
                new SlimFormField("Proxy usage:", ddlProxyUse),
                ctlManualConfiguration,
                new SlimFormField
                (
                    "Test configuration:",
                    new Div(txtTestUrl, btnTest, ctlConnectionMessage) { Class = "test-proxy-container" }
                )
                {
                    HelpText = "Test the proxy settings by entering a URL outside of the network, e.g. http://proxy-test.example/."
                },
                new ActionButtonContainer(btnSave, new CloseModalButtonLink()),
                new RenderJQueryDocReadyDelegator(w =>
                {
                    w.Write("$('#{0}')", ddlProxyUse.ClientID);
                    w.Write(".change(function(){");
                    // selectedIndex below 2 covers "No Proxy" and the system settings option,
                    // which hides the manual fields. This depends on the option order in
                    // ddlProxyUse. The trailing .change() runs the handler once on load, so
                    // visibility matches the preselected mode.
                    w.Write("if (this.selectedIndex < 2) $('#{0}').hide(); else $('#{0}').show();", ctlManualConfiguration.ClientID);
                    w.Write("}).change();");
                })
            );
        }
    }
}
