/*
 * Requests and activates a trial license key for the upgrade named by the UpgradeCode query
 * argument. The page first downloads upgrade information; if that fails, it shows only an error
 * box. Otherwise it shows the upgrade's name and description with a Request Trial button. The
 * click posts the trial code and the current canonical key to the integration service and stores
 * the returned key. It then posts that key with this machine's UID, and stores the returned
 * activation code only if it validates. Any exception in either step is shown in the error box,
 * and the button is disabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Configuration;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Upgrades;
using Privobex.Licensing.Org;
using Privobex.Licensing.V2;
using Privobex.Licensing.V2.PublishingApi;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing
{
    [Privobex.BuildMaster.Web.Security.SecuredTaskRequired(Privobex.BuildMaster.Web.Security.SecuredTask.RequestUpgradeTrial)]
    [ModalPage]
    [CanonicalUrl("/administration/licensing/request-upgrade-trial")]
    [Tag("licensing")]
    internal class RequestUpgradeTrialPage : CanonicalPageBase
    {
        /// <summary>
        /// The code is passed as the UpgradeCode argument, which the QueryStringArgument attribute
        /// maps back onto the property below.
        /// </summary>
        public static string BuildUrl(string upgradeCode)
        {
            return BuildBaseUrl<RequestUpgradeTrialPage>(Arg("UpgradeCode", upgradeCode));
        }

        public override ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        [QueryStringArgument]
        public string UpgradeCode { get; set; }

        protected override void CreateChildControls()
        {
            Title = "Request 7-day Trial";

            // The downloaded information is a lookup keyed by upgrade code, used below for the
            // heading.
            var upgradeInformation = UpgradeInformationDownloader.GetUpgradeInformation();

            // The early return means no button or error box is added when the information cannot
            // be downloaded.
            if (upgradeInformation == null)
            {
                this.MainContent.Add(
                    new InfoBox
                    {
                        BoxType = InfoBox.InfoBoxTypes.Error,
                        Controls =
                        {
                            new Div
                            {
                                InnerHtml = string.Format(
                                    "There was an error downloading upgrade information from privobex. Please " +
                                    "<a href=\"http://privobex.com/contact?utm_source=buildmaster&utm_medium=noconnect&utm_campaign=bminternal4\">contact us</a> " +
                                    "for further information.")
                            }    
                        }
                    }
                );

                return;
            }

            var info = upgradeInformation[this.UpgradeCode];
            var btnRequestUpgrade = new Button { CssClass = "button", Text = "Request Trial" };
            var ctlErrorBox = new InfoBox { BoxType = InfoBox.InfoBoxTypes.Error, Visible = false };
            
            // Both service calls run inside one try block, so a failure in the request step skips
            // activation entirely.
            btnRequestUpgrade.Click += (s, e) => 
            {
                try
                {
                    //request new key
                    string localKey;
                    // Each call gets its own client with a Timeout of 10000.
                    using (var client = new PrivobexDotComWebClient { Timeout = 10000 } )
                    {
                        var values = new NameValueCollection();
                        values.Add("upgradeTrialCode", this.UpgradeCode);
                        values.Add("key", LicensingInformation.Instance.CanonicalKey.ToString());

                        // Trimming the trailing slash means a configured base ending in "/" still
                        // yields a single slash before request-key.
                        var result = client.UploadValues(CoreExConfig.IntegrationUrl.TrimEnd('/') + "/request-key", values);
                        // The response bytes are decoded with the system default encoding. The key
                        // is stored before activation is attempted, so it stays recorded even if
                        // activation then fails.
                        localKey = Encoding.Default.GetString(result);
                        StoredProcs.LicenseKeys_AddLicenseKey(localKey).ExecuteNonQuery();
                    }

                    // activate key
                    using (var client = new PrivobexDotComWebClient { Timeout = 10000 })
                    {
                        var values = new NameValueCollection();
                        values.Add("licenseKey", localKey);
                        // The same GetMachineUID value is sent here and used again to validate the
                        // returned activation code.
                        values.Add("machineUID", LicenseActivationValidator.GetMachineUID());

                        var result = client.UploadValues(CoreExConfig.IntegrationUrl.TrimEnd('/') + "/activate", values);
                        var activationCode = Encoding.Default.GetString(result);
                        
                        //clear license cache
                        this.Cache.Remove("inedobm_licensevalid");

                        // Only a code that validates against this key and machine is stored; if it
                        // does not validate, nothing is stored, no error is shown, and the window
                        // still closes.
                        if(LicenseActivationValidator.ValidateActivationCode(activationCode, localKey, LicenseActivationValidator.GetMachineUID()))
                            StoredProcs.LicenseKeys_ActivateLicenseKey(localKey, activationCode).ExecuteNonQuery();
                    }

                    // This point is reached only after both calls return without an exception.
                    this.CloseModalWindow(true);
                }
                catch (Exception ex)
                {
                    // The exception's message is placed in the error text, and the button is
                    // disabled so that the same rendering cannot retry.
                    ctlErrorBox.Controls.Add(new Div { InnerHtml = string.Format("There was an error with the key request: {0}." +
                        "Please <a href=\"http://privobex.com/contact?utm_source=buildmaster&utm_medium=noconnect&utm_campaign=bminternal4\">contact us</a> " +
                        "for further information.", ex.Message) });
                    ctlErrorBox.Visible = true;
                    btnRequestUpgrade.Enabled = false;
                }
            };

            // The description paragraph tells the user that a trial can be requested only once per
            // upgrade.
            this.MainContent.Add(
                new PageHeading { Title = info.Name + " Upgrade", Description = info.ShortDescription },
                new P { InnerHtml = "To try this upgrade free for seven (7) days, simply click the <em>request trial</em> button below. Doing this will " +
                "request an additional key from privobex.com, add it to your license keys, and then activate the key. " +
                "Please note that you may request a trial for this upgrade only once." },
                ctlErrorBox,
                new ActionButtonContainer(btnRequestUpgrade, new CloseModalButtonLink())
            );
        }
    }
}
