/*
 * Test page that renders a required validating text box, two time pickers and a postback button,
 * so their client-side validation and picking can be tried by hand. One picker is required and
 * starts empty; the other is seeded with the current time of day. The jQuery timepicker resource
 * is included before the controls are added to the main content.
 */
using System;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.TestPages;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.TestPages
{
    [CanonicalUrl("/test/timepicker")]
    internal sealed class TimepickerTestPage : TestPageBase
    {
        /// <summary>
        /// Targets jq171, while the other pages in this document use jq161.
        /// </summary>
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq171;
        
        /// <summary>
        /// Takes no arguments because the page reads no query string values.
        /// </summary>
        public static string BuildUrl()
        {
            return CommonBuildMasterPageBase.BuildBaseUrl<TimepickerTestPage>();
        }

        protected override void CreateChildControls()
        {
            // Includes the timepicker client resource that the TimePicker controls below rely on.
            this.IncludeClientResource(ControlResources.jquery_timepicker);

            this.MainContent.Add(
                new PageHeading { Title = this.Title },
                new WhiteBox(
                    new H2("Hello Robin"),
                    new P(
                        new Privobex.Web.Controls.ValidatingTextBox
                        {
                            Required = true
                        }
                    ),
                    new P(
                        new Privobex.Web.Controls.TimePicker
                        {
                            Required = true
                        }
                    ),
                    new P(
                        new Privobex.Web.Controls.TimePicker
                        {
                            TimeFromMidnight = DateTime.Now.TimeOfDay
                        }
                    ),
                    new P(
                        new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink()
                        {
                            InnerText = "HRobin"
                        }
                    )
            ));
        }
    }
}
