/*
 * Renders an admin modal that chooses how outbound connections use a proxy, fills its fields from
 * CoreExConfig and writes them back on save. CreateChildControls builds the form and emits client
 * script. That script shows or hides the manual-settings group and posts the current, unsaved
 * field values to TestProxySettings. TestProxySettings makes one request through the described
 * proxy and replies with an empty body on success or the exception message on failure. Saving
 * copies the selection into CoreExConfig, then restarts the site and service before closing the
 * modal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration
{
    [CanonicalUrl("/administration/proxy-configuration")]
    [PageTitle("Proxy Configuration")]
    [SecuredTaskRequired(SecuredTask.Admin_ConfigureServer)]
    [SecuredTaskRequired(SecuredTask.Admin_ManageConfig)]
    [Tag("proxy")]
    [ModalPage]
    internal sealed class ProxyConfigurationModalPage : CanonicalPageBase
    {
        public ProxyConfigurationModalPage()
        {
        }

        public override ResourceVersion TargetClientResourceVersion
        {
            get
            {
                return PrivobexLibCR.Versions.jq161;
            }
        }

        /// <summary>
        /// Endpoint behind the Test button. It reads the form fields posted by the client script,
        /// not the page's controls. Every failure, including bad input, is reported by writing the
        /// exception message, so an empty response is the only success signal the script checks.
        /// </summary>
        [SecuredTaskRequired(SecuredTask.Admin_ConfigureServer)]
        private static void TestProxySettings(HttpContext context)
        {
            try
            {
                string text = context.Request.Form["testUrl"];
                if (string.IsNullOrEmpty(text))
                {
                    throw new ArgumentException("No test URL specified.");
                }
                Uri testUri;
                if (!Uri.TryCreate(text, UriKind.Absolute, out testUri) || (testUri.Scheme != Uri.UriSchemeHttp && testUri.Scheme != Uri.UriSchemeHttps))
                {
                    throw new ArgumentException("The test URL must be an absolute http or https URL.");
                }
                WebRequest webRequest = WebRequest.Create(testUri);
                string queryString = context.Request.Form["proxyUse"];
                // proxyUse carries the dropdown's values. "none" clears the proxy, "windows" takes
                // the default proxy, and "manual" builds one from the posted fields. Any other
                // value throws, so the client shows an error.
                if (queryString == "none")
                {
                    webRequest.Proxy = null;
                }
                else
                {
                    if (queryString == "windows")
                    {
                        webRequest.Proxy = WebRequest.DefaultWebProxy;
                    }
                    else
                    {
                        if (queryString != "manual")
                        {
                            throw new ArgumentException();
                        }
                        WebProxy webProxy = new WebProxy();
                        webProxy.BypassProxyOnLocal = (context.Request.Form["bypassLocal"] == "y");
                        // Line endings are normalised before splitting. For example,
                        // "a.com\r\n\r\nb.com" becomes ["a.com","b.com"] because blank entries are
                        // dropped. A missing field yields an empty list.
                        string[] bypassList = (context.Request.Form["bypassList"] ?? string.Empty).Replace("\r", "").Split(new char[]
						{
							'\n'
						}, StringSplitOptions.RemoveEmptyEntries);
                        webProxy.BypassList = bypassList;
                        // The proxy address always uses the http scheme. int.Parse throws on an
                        // empty or non-numeric port, and that message is what the client then
                        // displays.
                        UriBuilder uriBuilder = new UriBuilder("http", context.Request.Form["host"], int.Parse(context.Request.Form["port"]));
                        webProxy.Address = uriBuilder.Uri;
                        // Credentials are attached even when the user name and password are blank.
                        webProxy.Credentials = new NetworkCredential(context.Request.Form["userName"], context.Request.Form["password"]);
                        webRequest.Proxy = webProxy;
                    }
                }
                // The response matters only for whether this call throws. A protocol error such as
                // a 404 raises a WebException, whose message becomes the reply.
                webRequest.GetResponse();
            }
            catch (Exception ex)
            {
                context.Response.Write(ex.Message);
            }
        }
        /// <summary>
        /// Produces this page's URL with no query parameters.
        /// </summary>
        public static string BuildUrl()
        {
            return CommonBuildMasterPageBase.BuildBaseUrl<ProxyConfigurationModalPage>(new KeyValuePair<string, object>[0]);
        }

        protected override void CreateChildControls()
        {
            DropDownList ddlProxyUse = new DropDownList
            {
                ID = "ddlProxyUse",
                Items = 
				{
					new ListItem("No Proxy", "none"),
					new ListItem("Use Windows Proxy Settings", "windows"),
					new ListItem("Manual Configuration", "manual")
				}
            };
            // When the proxy is disabled nothing is selected, so the list shows its first item,
            // "No Proxy".
            if (CoreExConfig.Proxy_Enable)
            {
                ddlProxyUse.SelectedValue = (CoreExConfig.Proxy_UseDefault ? "windows" : "manual");
            }
            TextBox txtHost = new TextBox
            {
                ID = "txtHost",
                Width = 250,
                Text = CoreExConfig.Proxy_Host
            };
            ValidatingTextBox txtPort = new ValidatingTextBox
            {
                ID = "txtPort",
                Width = 250,
                Type = ValidationDataType.Integer,
                Text = ((CoreExConfig.Proxy_Port != 0) ? CoreExConfig.Proxy_Port.ToString() : "")
            };
            TextBox txtUserName = new TextBox
            {
                ID = "txtUserName",
                Width = 250,
                Text = CoreExConfig.Proxy_Username
            };
            PasswordTextBox txtPassword = new PasswordTextBox
            {
                ID = "txtPassword",
                Width = 220,
                Text = CoreExConfig.Proxy_Password
            };
            TextBox txtExcludeURLs = new TextBox
            {
                ID = "txtExcludeURLs",
                Width = 250,
                TextMode = TextBoxMode.MultiLine,
                Rows = 4,
                Text = string.Join(Environment.NewLine, CoreExConfig.Proxy_BypassUrls ?? new string[0])
            };
            CheckBox chkBypassLocal = new CheckBox
            {
                ID = "chkBypassLocal",
                Text = "Bypass Local Addresses",
                Checked = CoreExConfig.Proxy_BypassOnLocal
            };
            FormFieldGroup ctlManualConfiguration = new FormFieldGroup("Manual Configuration", new Control[]
			{
				new SimpleHtml.P("The following determine how BuildMaster will connect to the proxy."), 
				new SimpleHtml.P("By default, all URL's will pass through the proxy unless they are excluded."), 
				new SimpleHtml.P(new StringBuilder().Append("When Bypass Local Addresses is set, requests to local Internet resources ").Append("do not use the proxy server. Local requests are identified by the lack of a period (.) in the URI, as in http://webserver/, ").Append("or access the local server, including http://localhost, http://loopback, or http://127.0.0.1.").ToString())
			}, false, new FormField[]
			{
				new StandardFormField("Proxy Host/Server:", txtHost),
				new StandardFormField("Port:", txtPort),
				new StandardFormField("User Name:", txtUserName),
				new StandardFormField("Password:", txtPassword),
				new StandardFormField("Exclude URL's:", txtExcludeURLs),
				new StandardFormField(string.Empty, chkBypassLocal)
			})
            {
                ID = "ctlManualConfiguration"
            };
            TextBox txtTestUrl = new TextBox
            {
                ID = "txtTestUrl",
                Width = 220
            };
            Button btnTest = new Button
            {
                ID = "btnTest",
                CssClass = "buttonMinor",
                Text = "Test"
            };
            Button button = new Button
            {
                CssClass = "button",
                Text = "Save Proxy Settings"
            };
            // The handler maps the choice by SelectedIndex, not by value, so the item order above
            // must stay none, windows, manual. Choosing none or windows leaves the previously
            // stored manual fields untouched.
            button.Click += delegate(object s, EventArgs e)
            {
                if (ddlProxyUse.SelectedIndex == 0)
                {
                    CoreExConfig.Proxy_Enable = false;
                }
                else
                {
                    if (ddlProxyUse.SelectedIndex == 1)
                    {
                        CoreExConfig.Proxy_Enable = true;
                        CoreExConfig.Proxy_UseDefault = true;
                    }
                    else
                    {
                        CoreExConfig.Proxy_Enable = true;
                        CoreExConfig.Proxy_UseDefault = false;
                        CoreExConfig.Proxy_BypassOnLocal = chkBypassLocal.Checked;
                        // Regex.Split keeps blank lines, unlike the test path. For example,
                        // "a.com\r\n\r\nb.com" gives ["a.com","","b.com"], and an empty box gives
                        // [""].
                        CoreExConfig.Proxy_BypassUrls = Regex.Split(txtExcludeURLs.Text, "\r?\n");
                        CoreExConfig.Proxy_Host = txtHost.Text;
                        CoreExConfig.Proxy_Password = txtPassword.Text;
                        CoreExConfig.Proxy_Port = Util.Int.ParseZ(txtPort.Text);
                        CoreExConfig.Proxy_Username = txtUserName.Text;
                    }
                }
                // Writing a file under bin makes ASP.NET restart the application. The new settings
                // are all assigned before this file write and the ServiceUtil.Restart call, and
                // only then does the modal close.
                File.WriteAllText(Server.MapPath("~/bin/reset"), "Dummy file to force a site reset");
                ServiceUtil.Restart();
                this.CloseModalWindow(true);
            };
            HtmlGenericControl ctlProxyTestStatus = new HtmlGenericControl("span")
            {
                ID = "ctlProxyTestStatus",
                Controls = 
				{
					new SimpleHtml.Img
					{
						Src = "/resources/images/icons/status-loading.gif"
					},
					new LiteralControl(" "),
					new HtmlGenericControl("span")
					{
						InnerText = "Testing..."
					}
				}
            };
            // Hiding through visibility rather than display keeps the status span's space
            // reserved, so the layout does not shift when the script makes it visible.
            ctlProxyTestStatus.Style[HtmlTextWriterStyle.Visibility] = "hidden";
            this.MainContent.Add(new Control[]
			{
				new PageHeading
				{
					Title = this.Title,
					Description = "The settings on this page affect how BuildMaster connects to external servers."
				},
				new FormFieldGroup("Proxy Usage", "By default, no proxy is used.", false, new FormField[]
				{
					new StandardFormField(string.Empty, ddlProxyUse)
				}),
				ctlManualConfiguration,
				new FormFieldGroup("Test Configuration", "Test the proxy settings by entering a URL outside of the network, e.g. http://privobex.com/.", true, new FormField[]
				{
					new StandardFormField("Url:", new Control[]
					{
						txtTestUrl,
						new LiteralControl(" "),
						btnTest,
						new LiteralControl("<br/>"),
						ctlProxyTestStatus
					})
				}),
				new InfoBox
				{
					BoxType = InfoBox.InfoBoxTypes.Warning,
					Controls = 
					{
						new LiteralControl("Saving these changes will restart the website and BuildMaster service, causing a brief outage of BuildMaster. This will also fail all currently executing builds and deployments.")
					}
				},
				new ActionButtonContainer(new object[]
				{
					button,
					new CloseModalButtonLink()
				}),
				new RenderJQueryDocReadyDelegator(delegate(TextWriter w)
				{
					// These WriteLine calls take format arguments, so doubled braces emit literal
					// JavaScript braces. Lines written without arguments use single braces.
					w.WriteLine("$('#{0}').change(function() {{", ddlProxyUse.ClientID);
					w.WriteLine("  if($(this).val() == 'manual')");
					w.WriteLine("    $('#{0}').show();", ctlManualConfiguration.ClientID);
					w.WriteLine("  else");
					w.WriteLine("    $('#{0}').hide();", ctlManualConfiguration.ClientID);
					w.WriteLine("});");
					// Firing change once on load applies the initial state, so the manual group
					// stays hidden unless the saved selection is manual.
					w.WriteLine("$('#{0}').change();", ddlProxyUse.ClientID);
					w.WriteLine("$('#{0}').click(function() {{", btnTest.ClientID);
					w.WriteLine("  $('#{0}').hide();", btnTest.ClientID);
					w.WriteLine("  $('#{0} img').attr('src', '/resources/images/icons/status-loading.gif');", ctlProxyTestStatus.ClientID);
					w.WriteLine("  $('#{0} span').text('Testing...');", ctlProxyTestStatus.ClientID);
					w.WriteLine("  $('#{0}').css('visibility', 'visible');", ctlProxyTestStatus.ClientID);
					// Posts the current field values, saved or not, to the URL of the
					// TestProxySettings delegate. The object keys must match the Form names that
					// method reads. bypassLocal is sent as 'y' or 'n' to match its == "y" test.
					w.WriteLine("  $.post('{0}', {{ testUrl: $('#{1}').val(), proxyUse: $('#{2}').val(), bypassLocal: ($('#{3}').prop('checked') ? 'y' : 'n'), bypassList: $('#{4}').val(), host: $('#{5}').val(), port: $('#{6}').val(), userName: $('#{7}').val(), password: $('#{8}').val() }}, function(data) {{", new object[]
					{
						DynamicHttpHandling.GetProcessRequestDelegateUrl(TestProxySettings),
						txtTestUrl.ClientID,
						ddlProxyUse.ClientID,
						chkBypassLocal.ClientID,
						txtExcludeURLs.ClientID,
						txtHost.ClientID,
						txtPort.ClientID,
						txtUserName.ClientID,
						txtPassword.ClientID
					});
					// Any non-empty reply is treated as the error text. Only an empty body counts
					// as success.
					w.WriteLine("    if(data) {");
					w.WriteLine("      $('#{0} img').attr('src', '/resources/images/icons/status-fail.svg');", ctlProxyTestStatus.ClientID);
					w.WriteLine("      $('#{0} span').text('Error: ' + data);", ctlProxyTestStatus.ClientID);
					w.WriteLine("    } else {");
					w.WriteLine("      $('#{0} img').attr('src', '/resources/images/icons/status-success.svg');", ctlProxyTestStatus.ClientID);
					w.WriteLine("      $('#{0} span').text('Success!');", ctlProxyTestStatus.ClientID);
					w.WriteLine("    }");
					// The Test button reappears only once the post completes, so repeated clicks
					// do not overlap while a test is running.
					w.WriteLine("    $('#{0}').show();", btnTest.ClientID);
					w.WriteLine("  });");
					// Returning false cancels the button's normal form postback, so testing never
					// submits or saves the page.
					w.WriteLine("  return false;");
					w.WriteLine("});");
				})
			});
        }
    }
}
