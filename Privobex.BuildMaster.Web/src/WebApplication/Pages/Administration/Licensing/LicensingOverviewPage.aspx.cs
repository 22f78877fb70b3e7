/*
 * Renders the licensing administration page, with license key details and compliance in one column
 * and the named users in the other. License figures come from LicensingInformation.Current and its
 * licensable properties, which are read once while the controls are built. Named users are loaded
 * from the database through a new Context. Two Ajax methods remove named users, either all of them
 * or one by name, and the links that call them re-render the named-user table when they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ErrorLogs;
using Privobex.Licensing;
using Privobex.Serialization;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Security;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;

using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing
{
    [PageTitle("Licensing Overview")]
    [CanonicalUrl("/administration/licensing")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminEventHandlersEdit)]
    [LicenseNotRequired]
    internal sealed class LicensingOverviewPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<LicensingOverviewPage>();
        }

        protected override void CreateChildControls()
        {
            // LicenseKey is null when no key is set. The null-conditional checks and the Visible
            // flags on the key-dependent fields below cover that case.
            var licenseData = LicensingInformation.Current;

            // The fallback text remains when there is no key or the key has no expiry date.
            // Otherwise the expiry is shown as a short date in the current culture's format.
            string expires = "never expires";
            if (licenseData.LicenseKey?.ExpiresDate!= null)
                expires = licenseData.LicenseKey.ExpiresDate.Value.ToShortDateString();

            // The properties are materialized once because they are enumerated twice: once to
            // decide whether the compliance error box shows, and once to build one form field per
            // property.
            var props = LicensingInformation.EnumerateLicensableProperties().ToList().AsReadOnly();

            // The delete buttons and the clear link name this table in UpdateOnClose, which is why
            // it is marked as needing its ID rendered.
            var namedUsersList = new StyledTable(new StyledTableHeaderRow("Name", "Last Accessed", ""))
            {
                ID = "RUBBISH",
                IsIdRequired = true
            };


            var context = new Context(false);
            // Each named user gets one row holding the name, the last access time (or "(never)"
            // when the formatted time is empty) and a delete button bound to that user name.
            foreach (var nu in context.Security_GetNamedUsers())
            {
                namedUsersList.Rows.Add(
                    nu.User_Name,
                    new I(WUtil.FormatUtcDateTime(nu?.LastAccessed_Date, DateTimeFormat.DateTime24Short).CoalesceString("(never)")),
                    string.Equals(nu.User_Name, UserContext.Current.UserInfo.Name) ? (object)"" :
                        new ActionButtonContainer(
                            new SmallDeleteActionButton(ActionHandlerDirective.CreateAsync<string>(DeleteNamedUser, nu.User_Name))
                            {
                                UpdateOnClose = namedUsersList
                            }
                        )
                );
            }

#pragma warning disable
            // The error box appears only when at least one licensable property is not compliant.
            // The license status block is green only when the key is both valid and unexpired; an
            // invalid or expired key shows it as an error. Each property field is shown solid only
            // when it is out of compliance, so failing limits stand out.
            MainContent.Add(
                new BuildMaster.Web.WebApplication.Controls.SimpleAdministrationBanner
                    ("Licensing & Activation")
                ,
                new ContentContainer(
                    new InfoBox(
                        new P("One or more license key restrictions are invalid for the current license, see the properties below for more information.")
                    )
                    {
                        BoxType = InfoBoxType.Error,
                        Visible = props.Any(p => !p.Compliant)
                    },
                    new TwoColumnContainer
                    (
                        new TitledContainer
                        (
                            "License Key Details"
                            ,
                            new Div
                            (
                                new SlimFormField(
                                    "License key:",
                                    BuildMasterConfig.Licensing.Key.CoalesceString("none"),
                                    " ",
                                    new ModalHyperLink(ChangeLicenseKeyPage.BuildUrl(), "[change]")
                                )
                                ,
                                new SlimFormField(
                                    "License status:",
                                    new InfoBlock(licenseData.LicenseKeyStatusDescription)
                                    {
                                        Solid = false,
                                        BlockType = licenseData.IsLicenseKeyValid && !licenseData.IsLicenseKeyExpired ? InfoBlockType.Success : InfoBlockType.Error
                                    }
                                )
                                ,
                                new SlimFormField
                                (
                                    "License type:", 
                                    GetLicenseType(licenseData.LicenseKey))
                                    {
                                        Visible = licenseData.LicenseKey!= null
                                    }
                                ,
                                props.Select(p => new SlimFormField(
                                    $"Licensed {p.Name}:",
                                    new InfoBlock(p.Description)
                                    {
                                        BlockType = p.Compliant ? InfoBlockType.Success : InfoBlockType.Error,
                                        Solid = !p.Compliant
                                    }
                                )),
                                new SlimFormField(
                                    "Expiration:",
                                    expires
                                )
                                {
                                    Visible = licenseData.LicenseKey!= null
                                }
                                ,
                                new SlimFormField(
                                    "Activation code:",
                                    new ValidatingTextBox
                                    {
                                        TextMode = TextBoxMode.MultiLine,
                                        ReadOnly=true,
                                        Text = licenseData.ActivationCode,
                                        Rows = 5
                                    }
                                )
                                {
                                    // The read-only activation code box is hidden when there is no
                                    // code or the code is only whitespace.
                                    Visible = !string.IsNullOrWhiteSpace(licenseData.ActivationCode)
                                }
                                ,
                                new SlimFormField(
                                    "Activation status:",
                                    new InfoBlock
                                    (
                                        licenseData.ActivationCodeStatusDescription
                                    )
                                    {
                                        Solid = false,
                                        BlockType = licenseData.IsActivationCodeValid
                                            ? InfoBlockType.Success
                                            : licenseData.InActivationGracePeriod
                                                ? InfoBlockType.Warning
                                                : InfoBlockType.Error
                                    },
                                    new InlineButtonContainer(
                                        " ",
                                        new ModalHyperLink
                                        (
                                            AutoActivatePage.BuildUrl(),
                                            "[activate]"
                                        )
                                        {
                                            RefreshOnClose = true
                                        }
                                    )
                                    {
                                        // The activation status is Success when the code is valid,
                                        // Warning during the activation grace period, and Error
                                        // otherwise. The activate link appears only when the code
                                        // is not valid but the key itself is valid and unexpired,
                                        // and the page refreshes after that modal closes.
                                        Small = true,
                                        Visible = !licenseData.IsActivationCodeValid && licenseData.IsLicenseKeyValid && !licenseData.IsLicenseKeyExpired
                                    }
                                )
                            )
                        ),
                        new TitledContainer
                        (
                            new TitledContainerHeading
                            (
                                "Named Users",
                                new ActionHyperLink(ActionHandlerDirective.CreateAsync(ClearNamedUsers), "clear")
                                {
                                    UpdateOnClose = namedUsersList
                                }
                            ),
                            namedUsersList
                        )
                    )
                )
            );
#pragma warning restore
        }

        [AjaxMethod]
        private static async Task ClearNamedUsers()
        {
            // The named user list is fetched once, then each user is removed by name, with every
            // removal awaited before the next one starts.
            foreach(var user in await new Context(false).Security_GetNamedUsersAsync())
            {
                await new Context(false).Security_RemoveNamedUserAsync(user.User_Name);
            }
        }

        [AjaxMethod]
        private static async Task DeleteNamedUser(string name)
        {
            // Removes only the named user whose name was bound to the clicked row's delete button.
            await new Context(false).Security_RemoveNamedUserAsync(name);
        }

        /// <summary>
        /// Maps the license type to a display label, returning "-" for a missing key and "Unknown"
        /// for any enum value not listed. The form field that uses this label is already hidden
        /// when there is no key.
        /// </summary>
        private string GetLicenseType(BuildMasterLicenseKey key)
        {
            if (key == null)
                return "-";

            switch (key.LicenseType)
            {
                case BuildMasterLicenseType.Enterprise:
                    return "Enterprise";
                case BuildMasterLicenseType.EnterpriseTrial:
                    return "Enterprise Trial";
                case BuildMasterLicenseType.Plus:
                    return "Plus";
                case BuildMasterLicenseType.Free:
                    return "Free";
                default:
                    return "Unknown";
            }
        }
    }
}
