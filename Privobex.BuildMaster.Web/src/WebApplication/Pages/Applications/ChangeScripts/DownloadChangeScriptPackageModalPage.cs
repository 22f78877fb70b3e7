/*
 * A modal page that builds a form for downloading the stand-alone change script deployment tool
 * for one application. CreateChildControls loads the application, then fills drop-downs for
 * releases, deployables and database providers from stored procedures. It adds a Download button
 * with a server-side click handler that redirects to /download-changescripter. It also emits a
 * jQuery click handler that builds the same URL in the browser and cancels the postback. Whether
 * the button, the script and most form groups are visible depends on how many provider items were
 * found. ProviderTypeInfo turns each stored provider configuration into a display name and a type
 * name, and deduplicates them by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls;
using Privobex.Web.ClientResources;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Databases;
using System.Reflection;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Providers.Database;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts
{
    [ModalPage]
    [Tag("change-scripts")]
    [Tag("databases")]
    [Privobex.BuildMaster.Web.WebApplication.PageFree.ApplicationCanonicalUrl("/change-scripts/download-deployment-tool")]
    [BuildMaster.Web.Security.SecuredTaskRequired(BuildMaster.Web.Security.SecuredTask.ViewDatabaseChangeScripts)]
    internal sealed class DownloadChangeScriptPackageModalPage : ApplicationPageBase
    {
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<DownloadChangeScriptPackageModalPage>(applicationId);
        }

        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq171; }
        }

        protected override void CreateChildControls()
        {
            var info = Data.StoredProcs.Applications_GetApplication(this.ApplicationId).Execute();
            // First() throws if the stored procedure returns no application row for this id.
            var app = info.Applications_Extended.First();
            this.Title = string.Format("Download {0} Change Script Deployment Tool", app.Application_Name);

            var ddlReleaseNumber = new DropDownList
            {
                ID = "ddlReleaseNumber",
                Width = 300
            };

            ddlReleaseNumber.Items.AddRange(
                Data.StoredProcs.Releases_GetReleases(this.ApplicationId, null, null)
                .Execute()
                .Select(r => new ListItem(r.Release_Number + Util.ConcatNE(" (", r.Release_Name, ")"), r.Release_Number))
                .ToArray()
            );

            // "(all)" has an empty value, which is sent as an empty deployableId to mean no
            // deployable filter.
            var ddlDeployable = new DropDownList
            {
                ID = "ddlDeployable",
                Width = 300,
                Items = { new ListItem("(all)", string.Empty) }
            };
            ddlDeployable.Items.AddRange(info.Deployables_Extended.Select(d => new ListItem(d.Deployable_Name, d.Deployable_Id.ToString())));

            var ddlProvider = new DropDownList
            {
                ID = "ddlProvider",
                Width = 300
            };

            // Each provider configuration is deserialized into a ProviderTypeInfo, and failures
            // come back as null and are dropped. Distinct then merges entries by Name through
            // ProviderTypeInfo's equality, so two configured providers of the same kind show as
            // one item. Items are sorted by name, and each item's value is the qualified type
            // name.
            ddlProvider.Items.AddRange(
                (Data.StoredProcs.DatabaseChangeScripts_GetDatabaseProviders(ApplicationId, null)
                .Execute()
                .Select(p => ProviderTypeInfo.GetProviderTypeInfo(p.Provider_Configuration))
                .Where(i => (i != null))
                .Distinct()
                .OrderBy(i => i.Name)
                .Select(i => new ListItem(i.Name, i.QualifiedName))).ToArray()
            );

            // setup download button
            var btnDownloadPackage = new Button
            {
                CssClass = "button",
                Text = "Download",
                CausesValidation = true,
                Visible = (ddlProvider.Items.Count > 0)
            };

            // Server-side path, kept for when the client script does not run; it carries the same
            // parameters as the client URL.
            btnDownloadPackage.Click += (s, e) =>
                {
                    // IsValid depends on the required-field validators attached to the provider
                    // and release drop-downs.
                    if (this.Page.IsValid)
                    {
                        // The release number and provider type are escaped because they are free
                        // text. deployableId is either a numeric id or empty for "(all)".
                        this.Response.Redirect(string.Format("/download-changescripter?applicationId={0}&deployableId={1}&releaseNumber={2}&providerType={3}", this.ApplicationId, ddlDeployable.SelectedValue, Uri.EscapeDataString(ddlReleaseNumber.SelectedValue), Uri.EscapeDataString(ddlProvider.SelectedValue)));
                    }
                };

            this.AdditionalHeadContent.Add(
                new RenderJQueryDocReadyDelegator(
                    (w) =>
                    {
                        w.WriteLine("$('#{0}').click(function() {{", btnDownloadPackage.ClientID);
                        w.WriteLine("  var relno = $('#{0}').val();", ddlReleaseNumber.ClientID);
                        // With exactly one provider its form group is not rendered (it is visible
                        // only for more than one item). Its value is therefore written into the
                        // script as a literal instead of being read from the page.
                        if (ddlProvider.Items.Count == 1)
                            w.WriteLine("  var provider = '{0}';", Util.JavaScript.JsonEncode(ddlProvider.Items[0].Value, true));
                        else
                            w.WriteLine("  var provider = $('#{0}').val();", ddlProvider.ClientID);

                        // The script stops here, without navigating, if no release or provider is
                        // available.
                        w.WriteLine("  if(!relno || !provider) { alert('You must select a release number and a database.'); return false; }");
                        // The client URL carries the deployable selection, empty meaning all, as the
                        // server-side redirect does.
                        w.WriteLine("  var deployable = $('#{0}').val() || '';", ddlDeployable.ClientID);
                        // These writes emit one JavaScript statement. With applicationId 7 it
                        // reads: window.location.href =
                        // '/download-changescripter?applicationId=7&deployableId=' +
                        // encodeURIComponent(deployable) + '&releaseNumber=' +
                        // encodeURIComponent(relno) + '&providerType=' +
                        // encodeURIComponent(provider);
                        w.Write("  window.location.href = '{0}?applicationId={1}", "/download-changescripter", ApplicationId);
                        w.Write("&deployableId=' + encodeURIComponent(deployable) + '");
                        w.Write("&releaseNumber=' + encodeURIComponent(relno) + '");
                        w.Write("&providerType=' + encodeURIComponent(provider);");
                        w.WriteLine();
                        // Returning false cancels the button's postback, so the server-side Click
                        // handler runs only when this script does not.
                        w.WriteLine("return false;");
                        w.WriteLine("});");
                    }
                )
                {
                    // With no providers the button is hidden, so the script is omitted too.
                    Visible = ddlProvider.Items.Count > 0
                }
            );

            // The form is shown in this order: heading, license notice, no-provider notice, then
            // the field groups and button. The license notice disables only the release list, the
            // provider list and the button. The deployable group appears only when there are at
            // least two deployables besides "(all)".
            this.MainContent.Add(
                new PageHeading() { Description = "The change script deployment tool is a self-contained program that you may use to execute change scripts without BuildMaster." },
                new UpgradeOverview { PlusFeatureCode = Data.Domains.UpgradeCodes.ChangeScriptDeployer, WarningText = "The current license does not permit the use of the stand-alone change script deployer.", ControlsToDisable = { ddlReleaseNumber, ddlProvider, btnDownloadPackage } },
                // if there is no providers, render a notice
                new InfoBox {
                    BoxType = InfoBox.InfoBoxTypes.Info,
                    Visible = (ddlProvider.Items.Count == 0),
                    Controls = {
                        new LiteralControl("There are no "),
                        new SecuredLink
                        {
                            NavigateUrl = DatabasesOverviewPage.BuildUrl(this.ApplicationId),
                            Target = "_parent",
                            Text = "database providers",
                            Tasks = new[] { BuildMaster.Web.Security.SecuredTask.ManageDatabaseProviders },
                            ApplicationId = this.ApplicationId },
                        new LiteralControl(" configured for this application.")
                    }
                },
                new FormFieldGroup(
                    "Deployable",
                    "Only change scripts associated with the selected deployable will be packaged into the deployment tool.",
                    false,
                    new StandardFormField(
                        "Deployable:",
                        ddlDeployable
                    )
                )
                {
                    Visible = ddlDeployable.Items.Count > 2
                },
                new FormFieldGroup(
                    "Database Type",
                    "The database provider which will be included in the deployment tool. This is the type of database " +
                    "that the deployment tool will be able to execute change scripts against.",
                    false,
                    new StandardFormField(
                        "Database Provider:",
                        ddlProvider,
                        new StyledRequiredFieldValidator
                        {
                            ControlToValidate = ddlProvider.ID,
                        }
                    )
                )
                {
                    // The provider group is shown only when there is a real choice, meaning more
                    // than one provider.
                    Visible = ddlProvider.Items.Count > 1
                },
                new FormFieldGroup(
                    "Release Number",
                    "The release whose associated change scripts will be packaged into the deployment tool. " +
                    "Change scripts from all previous releases are also included.",
                    true, 
                    new StandardFormField(
                        "Release Number:",
                        ddlReleaseNumber,
                        new StyledRequiredFieldValidator
                        {
                            ControlToValidate = ddlReleaseNumber.ID,
                        }
                    )
                )
                {
                    // The release group is hidden when there are no providers, because nothing
                    // could be downloaded.
                    Visible = ddlProvider.Items.Count > 0
                },
                new ActionButtonContainer(btnDownloadPackage)
            );
        }

        /// <summary>
        /// A provider's display name and loadable type name, where equality and hashing use only
        /// Name so that Distinct can merge duplicates.
        /// </summary>
        private sealed class ProviderTypeInfo : IEquatable<ProviderTypeInfo>
        {
            private ProviderTypeInfo()
            {
            }

            public string Name { get; private set; }
            public string QualifiedName { get; private set; }

            public static ProviderTypeInfo GetProviderTypeInfo(string providerConfiguration)
            {
                try
                {
                    // Every failure here, including a missing ProviderPropertiesAttribute, which
                    // makes attribute.Name throw, is caught below. The caller then receives null.
                    var o = BuildMaster.Util.Persistence.DeserializeFromPersistedObjectXml(providerConfiguration);
                    var t = o.GetType();
                    var attribute = t.GetCustomAttribute<ProviderPropertiesAttribute>();

                    return new ProviderTypeInfo
                    {
                        Name = attribute.Name,
                        QualifiedName = t.FullName + "," + t.Assembly.GetName().Name 
                    };
                }
                catch
                {
                    return null;
                }
            }

            #region Equality support

            /// <summary>
            /// Reference equality is checked first, and null compares unequal. After that only Name
            /// decides.
            /// </summary>
            public bool Equals(ProviderTypeInfo other)
            {
                if (object.ReferenceEquals(this, other))
                    return true;
                else if (object.ReferenceEquals(other, null))
                    return false;

                // don't care about qualified name; any of them are probably good enough
                return (this.Name == other.Name);
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as ProviderTypeInfo);
            }

            public override int GetHashCode()
            {
                // The hash uses Name, like Equals, so equal items share a hash, and a null Name
                // hashes as the empty string.
                return (this.Name ?? string.Empty).GetHashCode();
            }

            #endregion

        }
    }
}
