/*
 * Lets a user holding the ConfigureApiKey task view and replace the stored API key.
 * CreateChildControls builds a text box prefilled from CoreExConfig.ApiKey, a generate button and
 * a save button. Saving writes the box's text back to configuration and redirects to the
 * administration overview. Clicking generate runs an injected jQuery script that calls GenerateKey
 * through a DelegateHandler URL and puts the returned GUID into the box. The server-side Click
 * handler on the same button also produces a GUID, so both routes yield the same kind of key.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.HttpHandlers;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.PageFree;
using Privobex.Web.Handlers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Administration
{
    /// <summary>
    /// The page answers at the canonical path, and requests to the older .aspx path are sent there
    /// with a temporary redirect.
    /// </summary>
    [Tag("buildmaster-api")]
    [CanonicalUrl("/administration/api-key")]
    [AlternateUrl("/Administration/ApiKey.aspx", RedirectType = RedirectType.TemporaryRedirect)]
    internal sealed class ApiKey : LegacyPageBase
    {
        public ApiKey()
        {
            // Set in the constructor so the blank master page is chosen before the page lifecycle
            // starts.
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
            this.Title = "API Key";
        }

        /// <summary>
        /// Declares the secured task this page performs. GenerateKey repeats the same task in its
        /// own attribute because it is reached through a separate handler URL.
        /// </summary>
        protected override SecuredTask[] TasksPerformed => new[] { SecuredTask.ConfigureApiKey };
        /// <summary>
        /// Selects the client script version the page targets. The doc-ready script below depends
        /// on jQuery's $ selector and $.ajax.
        /// </summary>
        protected override ResourceVersion TargetClientScriptVersion => PrivobexLibCR.Versions.jq161;

        public static string BuildUrl()
        {
            // Takes no arguments, so the result is the page's bare URL.
            return BuildBaseUrl<ApiKey>();
        }

        protected override void CreateChildControls()
        {
            // Starts from the stored key. When saved, whatever text is in the box replaces it,
            // including an empty string.
            var txtLicenseKey = new ValidatingTextBox
            {
                ID = "txtLicenseKey",
                Width = 250,
                Text = CoreExConfig.ApiKey
            };
            txtLicenseKey.Style.Add(HtmlTextWriterStyle.FontSize, "80%");

            var btnGenerate = new Button
            {
                ID = "btnGenerate",
                CssClass = "buttonMinor",
                Text = "generate"
            };

            // Server-side fallback for postback. The client script below normally cancels the
            // postback and fetches a key over AJAX instead.
            btnGenerate.Click += (s, e) =>
            {
                // Guid.ToString() with no format gives 32 hex digits in 8-4-4-4-12 groups
                // separated by hyphens, for example 36 characters in all.
                txtLicenseKey.Text = Guid.NewGuid().ToString();
            };

            var btnSaveChanges = new Button
            {
                ID = "btnSave",
                CssClass = "button",
                Text = "Save Changes"
            };

            btnSaveChanges.Click += (s, e) =>
            {
                // Saves the text as-is with no format check. Per the page text, a blank value
                // disables the API.
                CoreExConfig.ApiKey = txtLicenseKey.Text;
                // Response.Redirect with only a URL ends the current response, so nothing after
                // this runs for the save postback.
                this.Response.Redirect(
                    AdministrationOverviewPage.BuildUrl()
                );
            };

            // Controls render in the order they are added here, so the doc-ready script comes
            // after the text box and buttons whose ClientIDs it uses.
            this.MainContent.Add(
                new PageHeading
                {
                    Title = this.Title,
                    Description = "The API Key is used to restrict access to BuildMaster's API Service."
                },
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Information,
                    Controls =
                    {
                        new HtmlGenericControl("div")
                        {
                            Controls =
                            {
                                new HtmlGenericControl("strong")
                                {
                                    Controls =
                                    {
                                        new HtmlEncodedLiteral("BuildMaster's API provides complete access to "),
                                        new HtmlGenericControl("em") { InnerText = "all" },
                                        new HtmlEncodedLiteral(" data and functionality within BuildMaster.")
                                    }
                                }
                            }
                        },
                        new HtmlGenericControl("p")
                        {
                            InnerText = "Applications utilizing the API should either implement their own security or use the API's security methods to secure access. Care should also be taken in providing the API Key to developers."
                        }
                    }
                },
                new FormFieldGroup(
                    "BuildMaster API Key",
                    "The API Key is a string used to provide access to BuildMaster's API. The generate button will set the field to a new GUID, but you may enter any string.",
                    true,
                    new StandardFormField(
                        "API Key:",
                        new HtmlGenericControl("div")
                        {
                            Controls =
                            {
                                txtLicenseKey,
                                new Spacer(),
                                btnGenerate
                            }
                        },
                        new WebControl(HtmlTextWriterTag.P)
                        {
                            CssClass = "subLabel",
                            Controls =
                            {
                                new HtmlEncodedLiteral("Leaving this field blank will disable the API.")
                            }
                        }
                    )
                ),
                btnSaveChanges,
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // automatic key generation
                    w.Write("$('#{0}').click(function() {{", btnGenerate.ClientID);
                    // cache:false keeps each click from getting a cached response, so every click
                    // fetches a new GUID. "return false" then stops the button's postback.
                    w.Write("$.ajax({{url:'{0}', cache:false, success:function(key) {{", 
                        ResolveUrl(DelegateHandler.Create(new DelegateHandler.ProcessRequestHandler(GenerateKey))));
                    // ClientID is read while rendering, after both controls sit in the control
                    // tree, so it matches the rendered id attribute the jQuery selector needs.
                    w.Write("$('#{0}').val(key);", txtLicenseKey.ClientID);
                    w.Write("}});");
                    w.Write("return false;");
                    w.Write("});");
                })
            );
        }

        /// <summary>
        /// Reached over AJAX, so it carries the same task requirement as the page itself. Errors
        /// are written as text for the script to receive.
        /// </summary>
        [SecuredTaskRequired(SecuredTask.ConfigureApiKey)]
        [WriteExceptionsAsText]
        private static void GenerateKey(HttpContext context)
        {
            // With plain text the AJAX success callback receives the bare GUID string, and that
            // string goes straight into the text box.
            context.Response.ContentType = "text/plain";
            context.Response.Write(Guid.NewGuid().ToString());
            // Flushing sends the key to the client right after it is written.
            context.Response.Flush();
        }
    }
}
