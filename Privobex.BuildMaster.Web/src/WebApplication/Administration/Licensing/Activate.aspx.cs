/*
 * Serves a pop-up that activates a stored license key for this machine, first online and then, if
 * that fails, by hand. On render, CreateChildControls checks that the query-string Key is a known,
 * well-formed key, then emits jQuery that posts the key to ProcessAsyncRequest through a delegate
 * URL. That handler sends the key and machine ID to the integration endpoint, stores the returned
 * activation code when it validates, and answers with text or a 500 status. The client script then
 * either shows success and the close button, or reveals the hidden manual steps. In those steps,
 * the save button validates and stores a pasted code on postback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Licensing;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Routing;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.Handlers;
using Privobex.Licensing;
using Privobex.Web.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Licensing
{
    [LicenseNotRequired]
    [Tag("licensing")]
    [CanonicalUrl("/administration/licensing/license-key/activate")]
    [AlternateUrl("/Administration/Licensing/Activate.aspx", RedirectType = RedirectType.Temporary)]
    sealed class Activate : LegacyPopUpPageBase
    {
        public Activate()
        {
            this.Title = "Activate BuildMaster";
        }

        /// <summary>
        /// Produces this page's URL with the key as the "Key" argument, which binds to the Key
        /// property below.
        /// </summary>
        public static string BuildUrl(string key)
        {
            return BuildBaseUrl<Activate>(new[] { Arg("Key", key) });
        }

        /// <summary>
        /// Filled from the query string, and every check and call on the page uses it. A missing
        /// key makes the lookup at the top of CreateChildControls fail.
        /// </summary>
        [QueryStringArgument]
        public string Key { get; set; }

        /// <summary>
        /// The page must work before any valid license exists, so the license check is switched off
        /// here as well as through the class attribute.
        /// </summary>
        public override bool PerformLicenseCheck
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Only users allowed the server configuration task may use the page.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] 
                {
                    SecuredTasks.Admin_ServerConfiguration
                };
            }
        }

        /// <summary>
        /// Static handler reached only through the URL that WUtil.CreateDelegate builds in the
        /// client script. It reads the key from the "key" argument that script appends, not from
        /// the Key property.
        /// </summary>
        [LicenseNotRequired]
        private static void ProcessAsyncRequest(HttpContext ctx)
        {
            try {
                var key = ctx.Request.QueryString["key"];
                var param = new System.Collections.Specialized.NameValueCollection();
                param.Add("licenseKey", key);
                param.Add("machineUID", LicenseValidator.MachineUID);
                // Posts licenseKey and machineUID as form values. Trailing slashes are trimmed
                // from the base URL before "/activate" is added, so "base/" and "base" both yield
                // "base/activate".
                byte[] responseArray = new PrivobexDotComWebClient { Timeout = 10000 }.UploadValues(CoreExConfig.IntegrationUrl.TrimEnd('/') + "/activate", param);
                // The response bytes are read as the activation code text using the system default
                // encoding.
                var actCode = System.Text.Encoding.Default.GetString(responseArray);

                // Drops the cached validity result so the next license check recomputes it instead
                // of reusing the earlier answer.
                ctx.Cache.Remove("inedobm_licensevalid");

                // The code is stored only when it validates for this key. A rejected code is not
                // saved, yet the validation below still runs.
                if (LicenseValidator.ValidateActivationCode(actCode, key))
                    StoredProcs.LicenseKeys_ActivateLicenseKey(key, actCode).Execute();

                // Runs whether or not the code was stored. An exception here or in any step above
                // skips the success text and goes to the catch.
                LicenseValidator.Validate(new BuildMasterLicenseKey(key), actCode, true);

                // This text is the whole response body, and the client script puts a success icon
                // in front of it.
                ctx.Response.Write(" Your license key has been successfully validated!");
            }
            catch (Exception ex) {
                // The 500 status is what makes jQuery run the error callback, which shows this
                // message and opens the manual steps.
                ctx.Response.StatusCode = 500;
                ctx.Response.Write(ex.Message);
            }
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(new PageHeading { Title = "Let's Activate BuildMaster!" });

            try
            {
                // The key must match a stored key, ignoring case. A key never added, or no Key
                // argument at all, throws into the catch.
                if (!LicensingInformation.Instance.Keys.Any(k => string.Equals(k.ToString(), this.Key, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ArgumentException("Invalid license key.");
                }

                // The object is discarded; constructing it lets a key it rejects by throwing reach
                // the same error box.
                new BuildMasterLicenseKey(this.Key);
            }
            catch
            {
                // Any failure above shows one generic error and returns before the activation
                // controls are built.
                this.MainContent.Add(
                    new InfoBox {
                        BoxType = InfoBox.InfoBoxTypes.Error,
                        Controls = { 
                            new HtmlGenericControl { TagName = "h2", InnerText = "License Key Error!" },
                            new HtmlGenericControl { TagName = "p", InnerText = "Sorry. Before activating BuildMaster, you must first have a valid license key." },
                            new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                        }
                    }
                );
                return;
            }

            var divActivate = new HtmlGenericControl { ID = "divActivate", TagName = "div" };
            divActivate.Style.Add(HtmlTextWriterStyle.MarginBottom, "5px");

            // Starts hidden and is faded in only by the success callback, so the close button
            // appears once activation has finished.
            var btnCloseWindow = new CloseModalButtonLink() { InnerText = "Close", ID = "btnCloseWindow", TriggerRefresh = true };
            ((Element)btnCloseWindow).Style = "display: none;";

            // Holds the manual steps; it is hidden on load and shown only by the error callback.
            var divManualActivation = new HtmlGenericControl { ID = "divManualActivation", TagName = "div" };

            divActivate.Controls.Add(
                new Element("span") {
                    InnerHtml = new StatusImg { Status = StatusType.Loading }.ToString() + " Contacting vendor.example for License Activation..."
                },
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // Write takes a format string, so literal script braces are doubled. The key
                    // is URL-escaped and then JavaScript-string-encoded so it survives both the
                    // query string and the quoted literal.
                    w.Write("$.post('{0}&key={1}',function(data){{", WUtil.CreateDelegate(ProcessAsyncRequest), HttpUtility.JavaScriptStringEncode(Uri.EscapeDataString(this.Key)));
                    w.Write("  var html = data;");
                    // On success, the span's text is replaced by the success icon followed by the
                    // server text, and the close button fades in.
                    w.Write("  html = '{0}' + html;", JavaScript.JsonEncode(new StatusImg { Status = StatusType.Success }.ToString(), true));
                    w.Write("  $('#{0} > span').html(html);", divActivate.ClientID);
                    w.Write("$('#{0}').fadeToggle('fast');", btnCloseWindow.ClientID);
                    w.Write(" }).error(function(xhr){");
                    w.Write("  var html = xhr.responseText;");
                    // On failure, the whole divActivate content, not just the span, becomes the
                    // failed icon plus the server message.
                    w.Write("  html = '{0}' + html;", JavaScript.JsonEncode(new StatusImg { Status = StatusType.Failed }.ToString(), true));
                    w.Write("  $('#{0}').html(html);", divActivate.ClientID);
                    // Reveals the manual steps and grows the parent page's iframe whose name
                    // matches this window to 475px so the longer table fits.
                    w.Write("  $('#{0}').slideDown();parent.jQuery('iframe[name=\"' + window.name + '\"]').height('475px');", divManualActivation.ClientID);
                    w.Write("});");
                }),
                new ActionButtonContainer(btnCloseWindow)
            );

            var txtActivationCode = new ValidatingTextBox { Width = 300, Height = 100, TextMode = TextBoxMode.MultiLine };
            txtActivationCode.Style[HtmlTextWriterStyle.FontSize] = "11px";

            var btnSaveActivationCode = new Button { CssClass = "button", Text = "Save Activation Code" };
            // Postback handler where the trimmed code must validate against this key and this
            // machine's ID. If it does, the code is stored and the window closes; otherwise the
            // page re-renders with no message.
            btnSaveActivationCode.Click += (s, e) =>
            {
                var actCode = txtActivationCode.Text.Trim();

                if (LicenseValidator.ValidateActivationCode(actCode, this.Key, LicenseValidator.MachineUID))
                {
                    StoredProcs.LicenseKeys_ActivateLicenseKey(this.Key, actCode).ExecuteNonQuery();
                    CloseWindow(true);
                }
            };

            // Each step cell shows the key or machine ID HTML-encoded inside a read-only input
            // that selects its text on click for copying.
            divManualActivation.Controls.Add(
                new BuildMasterStyledTable
                {
                    Width = 500,
                    CellPadding = 3,
                    Rows = 
                    {
                        new TableHeaderRow {
                            Cells =
                            {
                                new TableHeaderCell { Text = "Manual Activation Required", ColumnSpan = 2 }
                            }
                        },
                        new TableRow {
                            Cells =   
                            {
                                new TableCell { Text = "<b>Step 1</b>", Width = 70 }, 
                                new TableCell { Text = "<p>Open up <a target=\"_blank\" href=\"http://vendor.example/support/activation?utm_source=buildmaster&utm_medium=activationlink&utm_campaign=bminternal4\">vendor.example/support/activation</a>.</p>" }
                            }
                        },
                        new TableRow {
                            Cells =   
                            {
                                new TableCell { Text = "<b>Step 2</b>" }, 
                                new TableCell { Text = string.Format("<p>Copy/paste the following License Key:</p><p><input type=\"text\" style=\"width:300px;font-size:11px;\" value=\"{0}\" readonly=\"readonly\" onclick=\"$(this).select();\" /></p>", HttpUtility.HtmlEncode(this.Key)) }
                            }
                        },
                        new TableRow {
                            Cells =   
                            {
                                new TableCell { Text = "<b>Step 3</b>" }, 
                                new TableCell { Text = string.Format("<p>Copy/paste the following Machine ID: </p><p><input type=\"text\" style=\"width:300px;font-size:11px;\" value=\"{0}\" readonly=\"readonly\" onclick=\"$(this).select();\" /></p>", HttpUtility.HtmlEncode(LicenseValidator.MachineUID)) }
                            }
                        },
                        new TableRow {
                            Cells =   
                            {
                                new TableCell { Text = "<b>Step 4</b>" }, 
                                new TableCell { Controls = { new LiteralControl("<p>Click Request Activation, then paste in code:</p>"), txtActivationCode } }
                            }
                        },
                        new TableRow {
                            Cells =   
                            {
                                new TableCell { Text = "<b>Step 5</b>" }, 
                                new TableCell { Controls = { new LiteralControl("<p>Click the save button below:</p>"), btnSaveActivationCode } }
                            }
                        }
                    }
                }
            );

            this.AdditionalHeadContent.AddLiteral("<style type=\"text/css\">p { margin:4px 0px; } .subH1 {margin:5px;}</style>");
            this.MainContent.Add(
                divActivate,
                divManualActivation,
                new RenderClientScriptDelegator(w =>
                {
                    // Hidden on the client rather than on the server, so the error callback's
                    // slideDown can reveal it without a postback.
                    w.Write("$('#{0}').hide();", divManualActivation.ClientID);
                })
            );
        }
    }
}
